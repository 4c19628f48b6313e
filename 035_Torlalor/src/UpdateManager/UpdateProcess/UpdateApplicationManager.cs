using System.Globalization;
using Torlalor.UpdateManager.Contracts;
using Torlalor.UpdateManager.Model;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// Used within the Update Manager to determine which applications are available for install
    /// </summary>
    public class UpdateApplicationManager : DisposableObject
    {
        #region UpdateApplicationManager - Private members

        private IUpdateApplication _updateApplicationProvider;

        #endregion

        #region Update Application Manage - Constructors


        /// <summary>
        /// Initializes a new instance of the UpdateApplicationManager class.
        /// </summary>
        public UpdateApplicationManager()
        {
            _updateApplicationProvider = RemotingProvider.GetProvider<IUpdateApplication>();
        }

        #endregion

        #region UpdateApplicationManager - Methods

        /// <summary>
        /// Resets the culture to a different one
        /// </summary>
        public bool ResetCultureInfo(CultureInfo selectedCulture)
        {
            // The result is false whenever the remote call throws, so callers cannot tell a
            // refusal from a failure.
            bool result = true;
            try
            {
                // The culture switch is asked of the update service over remoting; any exception
                // there is swallowed.
                result = _updateApplicationProvider.ResetCultureInfo(selectedCulture);
            }
            catch
            {
                result = false;
            }

            return result;
        }


        #endregion
    }
}
