namespace Bloomberg.FunctionBuilder.ParamsService
{
    /// <summary>
    /// ApiService configuration class
    /// </summary>
    public class ApiServiceConfig
    {
        /// <summary>
        /// Default host of the BpipeApi server
        /// </summary>
        public const string DefaultHost = "localhost";

        /// <summary>
        /// Default port number of the BpipeApi server
        /// </summary>
        public const int DefaultPort = 8194;

        /// <summary>
        /// Default service name. See BpipeApi for details. 
        /// </summary>
        public const string DefaultServiceName = "//blp/ftkitsvc";

        /// <summary>
        ///  Constructor that intializes properites to their default values
        /// </summary>
        public ApiServiceConfig()
        {
            // Defaults point at a local server on port 8194 using the ftkitsvc service; any
            // property may be replaced after construction.
            this.Host = DefaultHost;
            this.Port = DefaultPort;
            // The Fx and Dlib params services replace this through ServiceUri when they are
            // injected.
            this.ServiceName = DefaultServiceName;
        }

        /// <summary>
        /// Get/Set Host
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Get/Set Port number
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Get/Set service name
        /// </summary>
        public string ServiceName { get; set; }
    } // class ApiServiceConfig
}
