/*
 * Application exception that carries an integer error code and a description, and keeps both
 * across serialization: GetObjectData writes them after the base data, and the protected
 * constructor reads them back.
 */
#region Usings

using System;
using System.Runtime.Serialization;

#endregion Usings

namespace Common.Exceptions
{
    [Serializable]
    public class DiagnosticException : ApplicationException, ISerializable
    {
        public DiagnosticException() { }
        /// <summary>
        /// The enum member is stored as its integer value in ErrorCode.
        /// </summary>
        public DiagnosticException(DiagnosticErrorCodes code, string description) : this((int)code, description) { }
        public DiagnosticException(int errorCode, string description)
        {
            ErrorCode = errorCode;
            ErrorDesc = description;
        }
        /// <summary>
        /// A description alone gets error code 0.
        /// </summary>
        public DiagnosticException(string description) : this(0, description) { }
        protected DiagnosticException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These key names must match those written in GetObjectData, or the values are not
            // found when the exception is deserialized.
            ErrorCode = (int)info.GetValue("ErrorCode", typeof(int));
            ErrorDesc = info.GetString("ErrorDesc");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", ErrorCode);
            info.AddValue("ErrorDesc", ErrorDesc);
        }

        public int ErrorCode { get; set; }
        public string ErrorDesc { get; set; }
    }
}
