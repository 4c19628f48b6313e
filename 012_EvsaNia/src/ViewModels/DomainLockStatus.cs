/*
 * Groups a security domain with its lock status and a password as three bindable properties. Each
 * is kept in a private field and written only through the inherited SetPropertyValue helper.
 */
using EvsaNia.Common;
using Applications.Core;
using Common;
using SecurityDomain = Common.SecurityDomain;

namespace EvsaNia.ViewModels
{
    public class DomainLockStatus : ObservableObject
    {
        #region Fields

        private SecurityDomain securityDomain;
        private LockStatus lockStatus;
        private string password;

        #endregion

        #region Properties

        public SecurityDomain SecurityDomain
        {
            get { return this.securityDomain; }
            set { SetPropertyValue(ref this.securityDomain, value); }
        }
        /// <summary>
        /// Uses the same LockStatus type that AdjustmentViewModel assigns, for example
        /// PasswordNotSet after a successful disable.
        /// </summary>
        public LockStatus LockStatus
        {
            get { return this.lockStatus; }
            set { SetPropertyValue(ref this.lockStatus, value); }
        }
        public string Password
        {
            get { return this.password; }
            set { SetPropertyValue(ref this.password, value); }
        }

        #endregion
    }
}
