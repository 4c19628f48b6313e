/*
 * Fills a DTC display element with data from a unit's extended data record. The override logs
 * entry, reads the record through the data service, and copies either the lamp colour or the
 * status text plus the occurrence count into the element when a record comes back, then logs exit.
 * It depends on the inherited data service being a GEN45DataService.
 */
using EltaNia.Models.Feature;
using EltaNia.Services;
using Applications.Core;
using CommServices.Models;
using Common;
using Common.Models;
using GEN45Services.Util;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace GEN45Services.Services
{
    /// <inheritdoc />
    public class GEN45DTCService : DTCService, INotifyPropertyChanged
    {
        /// <summary>
        /// Sanitized runtime type name, set once in the constructor and used as the class name in
        /// both log messages of this class.
        /// </summary>
        private string _className;

        /// <summary>
        /// GEN45DTCService constructor
        /// </summary>
        /// <param name="dataService"></param>
        /// <param name="metadataService"></param>
        public GEN45DTCService(BaseServices.Services.IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            _className = GetType().Name.SanitizeValue();
        }

        #region Methods

        /// <summary>
        /// Updates the DTC extended data record by dtc number.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="dtc">The dtc.</param>
        public override void UpdateDTCExtendedDataRecordByDTCNumber(DTCElement element, DTCValue dtc)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            // The argument list, and the GetType calls on element and dtc inside it, are evaluated
            // only when debug logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> logMsgArguments = new List<Argument>
                {
                    new Argument { Name = "element", Value = element, Type = element.GetType().Name },
                    new Argument { Name = "dtc", Value = dtc, Type = dtc.GetType().Name },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, logMsgArguments));
            }
            // The as-cast gives null for any other data service type, so a GEN45DataService is
            // required here.
            DTCExtendedDataRecord dtcExtDataRec = (_dataService as GEN45DataService).ReadDTCExtendedDataRecordByDTCNumber(dtc);
            // With no record returned, element keeps whatever LampColor and Count it already had.
            if (dtcExtDataRec != null)
            {
                // A lit lamp (status not 0) shows the record's own lamp colour; an unlit one shows
                // the translated status text instead.
                element.LampColor = dtcExtDataRec.LampStatus != 0 ? dtcExtDataRec.LampColor.ToString() : _metadataService.TranslationMetadata.Get("DTC_STATUS_ACTIVE", TargetMetadataType.String);
                element.Count = dtcExtDataRec.DTCCount.ToString();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName));
            return;
        }
        #endregion
    }
}
