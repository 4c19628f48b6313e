/*
 * Gives communication failures their own error type; code and message go unchanged to
 * ErrorMessage.
 */
using Applications.Core.DataModel;
using System.Runtime.CompilerServices;

namespace VCCUServices.Services.Features.DTSF
{
    public class CommsErrorMessage : ErrorMessage
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommsErrorMessage(int errorCode, string message) : base(errorCode, message)
        { }
    }
}
