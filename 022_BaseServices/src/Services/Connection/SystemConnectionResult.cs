/*
 * Holds the outcome of a system connection as a success flag and an error code. Success is derived
 * once, in the constructor, so NoError yields success and any other code yields failure.
 */
using System.Collections.Generic;
using CommServices.Services;

namespace BaseServices.Services.Connection
{
    internal class SystemConnectionResult : ISystemConnectionResult
    {
        #region Properties

        public bool IsSuccess { get; private set; }

        public CommsErrorCode ErrorCode { get; internal set; }

        public int ClientSpecificErrorCode { get; set; }

        /// <summary>
        /// Error messages collected from different failures during system identification.
        /// </summary>
        public List<string> DetectedIdentifiers { get; internal set; }

        #endregion

        #region Constructors

        internal SystemConnectionResult(CommsErrorCode errorCode = CommsErrorCode.NoError)
        {
            // A later change to ErrorCode through its internal setter does not update IsSuccess.
            IsSuccess = errorCode == CommsErrorCode.NoError;
            ErrorCode = errorCode;
        }

        #endregion
    }
}
