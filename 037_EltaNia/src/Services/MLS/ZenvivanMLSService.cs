using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BaseServices.Services;
using BaseServices.Services.DialogService;
using Common;
using CyveVo.Services;
using MetadataServices.Metadata;

namespace EltaNia.Services.MLS
{
    /// <summary>
    /// The password domains (MLS) feature of a system: the domain rules and passwords stand in
    /// ZenvivanUDSDataService; this service hands them on and tells when a domain changes.
    /// </summary>
    public class ZenvivanMLSService : FeatureService, IMLSService
    {
        private readonly ZenvivanUDSDataService _udsDataService;

        public event EventHandler<MLSDomainUpdatedEventArg> MLSDomainStateUpdated = delegate { };

        public ZenvivanMLSService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            _udsDataService = (ZenvivanUDSDataService)dataService;
            _featureType = EltaNia.Models.Constants.Features.MLS;
        }

        public List<SecurityDomain> ReadEnabledPassword() => _udsDataService.ReadEnabledPassword();

        public List<SecurityDomain> GetLockedToolSecurityDomains() => _udsDataService.GetLockedToolSecurityDomains();

        public List<SecurityDomain> GetEnablePasswordList() => _udsDataService.GetEnablePasswordList();

        public List<SecurityDomain> GetSupportedPasswordList() => _udsDataService.GetSupportedPasswordList();

        public void LockSecurityDomain(SecurityDomain passwordType)
        {
            _udsDataService.LockSecurityDomain(passwordType);
            OnDomainUpdated(passwordType);
        }

        public bool ValidatePassword(int passwordType, string password)
        {
            bool valid = _udsDataService.ValidatePassword(passwordType, password);
            if (valid)
            {
                OnDomainUpdated((SecurityDomain)passwordType);
            }
            return valid;
        }

        public async Task<bool> ResetPassword(int passwordTypeEnum)
        {
            bool reset = await Task.Run(() => _udsDataService.ResetPassword(passwordTypeEnum));
            if (reset)
            {
                OnDomainUpdated((SecurityDomain)passwordTypeEnum);
            }
            return reset;
        }

        public async Task<bool> SetUserPassword(int passwordType, string password)
        {
            bool set = await Task.Run(() => _udsDataService.SetUserPassword(passwordType, password));
            OnDomainUpdated((SecurityDomain)passwordType);
            return set;
        }

        public async Task ShowKeyCycle()
        {
            await KeyCycleService.Instance.ShowKeyCycle(_udsDataService.CommService, 30, _dataService.GetKeyCycleTimeParameterDIDs());
        }

        private void OnDomainUpdated(SecurityDomain domain)
            => TryInvokeActiveDispatcher(() => MLSDomainStateUpdated(this, new MLSDomainUpdatedEventArg(domain)));
    }
}
