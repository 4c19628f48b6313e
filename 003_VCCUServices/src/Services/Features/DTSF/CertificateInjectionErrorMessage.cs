/*
 * Gives certificate injection failures their own error type, passing the code and message
 * unchanged to ErrorMessage.
 */
using Applications.Core.DataModel;
using System.Runtime.CompilerServices;

namespace VCCUServices.Services.Features.DTSF
{
    public class CertificateInjectionErrorMessage : ErrorMessage
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CertificateInjectionErrorMessage(int errorCode, string message) : base(errorCode, message)
        { }
    }
}
