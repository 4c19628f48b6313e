using Common;
using Applications.Core;
using Common.Models;

namespace TorveTro.Models
{
    /// <summary>
    /// Holds the metadata database name the Torvetro read their layout from.
    /// </summary>
    internal static class NorledorDBConstants
    {
        public static readonly string DBName = "NorledorMetadata";
    }
}
