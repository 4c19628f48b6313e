using BaseServices.SystemRecovery;

namespace BaseServices.Services.SystemRecovery
{
    /// <summary>
    /// ErrorCode is meaningful only when IsSuccess is false; a successful result keeps the default
    /// of zero.
    /// </summary>
    public class SystemRecoveryResult : ISystemRecoveryResult
    {
        #region Fields
		
		#endregion

		#region Properties
		
        /// <summary>
        /// Gets a value indicating whether this instance is success.
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public int ErrorCode { get; private set; }

		#endregion

		#region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemRecoveryResult" /> class.
        /// </summary>
        /// <param name="isSuccess">if set to <c>true</c> [is success].</param>
        /// <param name="errorCode">The error code.</param>
        public SystemRecoveryResult(bool isSuccess, int errorCode = 0)
        {
            // Immutable after construction, so a result can be raised in events and returned
            // without being changed later.
            IsSuccess = isSuccess;
            ErrorCode = errorCode;
        }

		#endregion
    }
}
