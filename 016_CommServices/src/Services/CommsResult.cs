using System.Runtime.CompilerServices;



namespace CommServices.Services
{
    /// <summary>
    /// Used to wrap the results of communication attempts
    /// </summary>
    public class CommsResult : ICommsResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommsResult"/> class.
        /// </summary>
        /// <param name="isSuccess">if set to <c>true</c> [is success].</param>
        /// <param name="connectionID">The connection identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommsResult( bool isSuccess = true, uint connectionID = uint.MaxValue )
        {
            this.IsSuccess = isSuccess;
            // A plain failure carries both failure flags combined, so callers testing either flag
            // see it as failed.
            this.ErrorCode = isSuccess ? CommsErrorCode.Success : ( CommsErrorCode.OperationFailure | CommsErrorCode.GeneralFailure );
            // On failure the connection ID is forced to uint.MaxValue, which every constructor
            // here uses to mean "no connection".
            this.ConnectionID = isSuccess ? connectionID : uint.MaxValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommsResult"/> class.
        /// </summary>
        /// <param name="errorCode">Numeric code (uint32) indicating the result of the communication operation.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommsResult( CommsErrorCode errorCode )
        {
            // An explicit error code always marks the result as failed, even if the code passed in
            // is Success.
            this.IsSuccess = false;
            this.ErrorCode = errorCode;
            this.ConnectionID = uint.MaxValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommsResult"/> class.
        /// </summary>
        /// <param name="isSuccess">if set to <c>true</c> [is success].</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="connectionID">The connection identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommsResult( bool isSuccess, CommsErrorCode errorCode, uint connectionID = uint.MaxValue )
        {
            // No consistency is enforced here: a caller can pair success with a failure code, or
            // failure with a real connection ID.
            this.IsSuccess = isSuccess;
            this.ErrorCode = errorCode;
            this.ConnectionID = connectionID;
        }
        /// <summary>
        /// Did the operation succeed or not
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is success; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuccess
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] set;
        }

        /// <summary>
        /// Numeric code indicating the result of the communication operation
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public CommsErrorCode ErrorCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] set;
        }

        /// <summary>
        /// A connection identifier used to associate an operation to a specific instance of an
        /// IComms object
        /// </summary>
        /// <value>
        /// The connection identifier.
        /// </value>
        public uint ConnectionID
        {
            // Only the constructors set this; uint.MaxValue is the default whenever no connection
            // applies.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }
    }
}
