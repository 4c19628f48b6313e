/*
 * Reports a failure, with the four identifying numbers shown as hex in its message plus optional
 * detail text.
 */
using System;

namespace SelviTia.Interfaces
{
    public class LVComputeException : Exception
    {
        private string _message;
        public LVComputeException(uint proj, uint prod, uint prot, int access, string message=null)
        {
            // For example, 18, 2, 10 and 3 give "LVC:0x12-0x2-0xA-0x3".
            _message = string.Format("LVC:0x{0:X}-0x{1:X}-0x{2:X}-0x{3:X}", proj, prod, prot, access);
            // Null or empty detail leaves only the code line.
            if (!string.IsNullOrEmpty(message))
                _message += Environment.NewLine + message;
        }

        public override string Message
        {
            get
            {
                return _message;
            }
        }
    }
}
