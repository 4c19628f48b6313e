using BaseServices.Models;
using BaseServices.Services;
using Common.Exceptions;

namespace CanY2Services
{
    /// <summary>
    /// Accessor of this part's hidden strings: it decodes nothing and returns a neutral placeholder
    /// made from the key (its number as text).
    /// </summary>
    internal static class SecureLoader
    {
        public static string GetString(int key) => key.ToString();
    }

    /// <summary>Error codes the comm service raises in its DiagnosticExceptions.</summary>
    internal static class DiagnosticError
    {
        public const int InvalidParameterKey = (int)DiagnosticErrorCodes.InvalidArgument;
        public const int InitProtocolFailed = (int)DiagnosticErrorCodes.Unknown;
    }

    /// <summary>The shorter read form the services of this part call: no flags means a plain read.</summary>
    internal static class DataServiceForms
    {
        public static IParameter Read(this IDataService dataService, string id) => dataService.Read(id, ReadWriteFlags.None);
    }
}

// Imported by the comm service; none of their types is used.
namespace Checksums { }
namespace Common.RetMsgs { }
namespace CommServices.Services.Protocols.CAN { }
