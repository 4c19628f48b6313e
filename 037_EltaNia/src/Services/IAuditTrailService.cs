/*
 * Defines the audit trail feature service, which returns the trail either as one parameter through
 * Read or as a list of items through getAuditTrailItems.
 */
using EltaNia.Models;
using CommServices.Models;
using CommServices.Services.Comms;
using Common;
using MetadataServices.Models;
using System.Collections.Generic;
using System.ComponentModel;
using BaseServices.Models;
using BaseServices.Services.Connection;
using EltaNia.Services.Connection;
using BaseServices.Services;
using Newtonsoft.Json;

namespace EltaNia.Services
{
  public interface IAuditTrailService : IFeatureService, INotifyPropertyChanged
  {
    IParameter Read();
    List<AuditTrailItem> getAuditTrailItems();
  }
}
