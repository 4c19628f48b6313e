namespace BaseServices.Services
{
    using System;

    /// <summary>
    /// The web service wrapper.
    /// </summary>
    public abstract class WebServiceWrapper
    {
        protected WebServices.IWebservice _webService;
        protected IWebServiceConfiguration _webServiceConfiguration;
        private System.Guid type;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceWrapper"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="webServiceConfiguration">The web service configuration.</param>
        /// <param name="webservice">The webservice.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected WebServiceWrapper(Guid type, IWebServiceConfiguration webServiceConfiguration, WebServices.IWebservice webservice)
        {
            this.Type = type;
            this._webServiceConfiguration = webServiceConfiguration;
            this._webService = webservice;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public Guid Type
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                return this.type;
            }
            // Private setter, so the type is fixed once the constructor runs.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Gets the webservice instance.
        /// </summary>
        public WebServices.IWebservice WebserviceInstance
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                return this._webService;
            }
        }
    }
}
