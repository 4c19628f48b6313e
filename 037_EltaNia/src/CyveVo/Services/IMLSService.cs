/*
 * Defines the contract for a feature service that manages security domains and their passwords. It
 * lists the enabled, supported and locked domains, locks a domain, and validates, resets or sets a
 * password. The password calls identify a domain by an int, while the list and lock calls use
 * SecurityDomain objects. Changes are announced through INotifyPropertyChanged and
 * MLSDomainStateUpdated.
 */
using EltaNia.Services;
using EltaNia.Services.Connection;
using EltaNia.Services.MLS;
using BaseServices.Services;
using Common;
using CommServices.Services.Comms;
using MetadataServices.Models;
using SecurityServices;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace CyveVo.Services
{
  public interface IMLSService : IFeatureService, INotifyPropertyChanged
  {
    System.Collections.Generic.List<SecurityDomain> ReadEnabledPassword();

    void LockSecurityDomain(SecurityDomain passwordType);

    System.Collections.Generic.List<SecurityDomain> GetLockedToolSecurityDomains();

    System.Collections.Generic.List<SecurityDomain> GetEnablePasswordList();

    System.Collections.Generic.List<SecurityDomain> GetSupportedPasswordList();

    /// <summary>
    /// ValidatePassword answers synchronously, whereas ResetPassword and SetUserPassword return
    /// Task&lt;bool&gt; and must be awaited to learn whether they succeeded.
    /// </summary>
    bool ValidatePassword(int passwordType, string password);

    System.Threading.Tasks.Task<bool> ResetPassword(int passwordTypeEnum);

    System.Threading.Tasks.Task<bool> SetUserPassword(int passwordType, string password);

    Task ShowKeyCycle();

    event EventHandler<MLSDomainUpdatedEventArg> MLSDomainStateUpdated;
  }
}
