namespace Bloomberg.FunctionBuilder.ParamsService
{
    using System;

    /// <summary>
    /// Exceptions thrown by the API service
    /// </summary>
    public class ApiServiceException : Exception
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public ApiServiceException()
            : base()
        {
        }

        /// <summary>
        /// Constructor where reason is provided
        /// </summary>
        /// <param name="reason">Exception reason</param>
        public ApiServiceException(ApiServiceExceptionReasonEnum reason)
            : base()
        {
            // Only the reason is recorded, so Message falls back to the default text of the base
            // Exception.
            this.ApiServiceExceptionReason = reason;
        }

        /// <summary>
        /// Constructor where message is provided
        /// </summary>
        /// <param name="msg">Exception message</param>
        public ApiServiceException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Constructor with reason and message
        /// </summary>
        /// <param name="reason">Exception reason</param>
        /// <param name="msg">Exception message</param>
        public ApiServiceException(ApiServiceExceptionReasonEnum reason, string msg)
            : base(msg)
        {
            // Constructors that take no reason leave ApiServiceExceptionReason at Unknown, the
            // zero value of the enum.
            this.ApiServiceExceptionReason = reason;
        }

        /// <summary>
        /// Get/set ApiServiceExceptionReason enum code 
        /// </summary>
        public ApiServiceExceptionReasonEnum ApiServiceExceptionReason { get; set; }
    }
}
