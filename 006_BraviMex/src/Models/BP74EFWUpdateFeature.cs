/*
 * Holds the state of a firmware update feature: two bootloader version parameters, a progress
 * message, a configuration, a BMC status and two grid rows. All of them are plain reference
 * holders, and the class does no update work of its own.
 */
using Applications.Core.DataModel;
using BaseServices.Models;
namespace BraviMex.Models
{
    public class BP74EFWUpdateFeature : BP74EFeature
    {
        IParameter _xmc1404BLVersion;
        IParameter _xmc4400BLVersion;
        /// <summary>
        /// Only the two version properties go through the base SetPropertyValue. Every other setter
        /// here just writes its field.
        /// </summary>
        public IParameter XMC4400BLVersion
        {
            get { return _xmc4400BLVersion; }
            set { SetPropertyValue(ref _xmc4400BLVersion, value); }
        }
        public IParameter XMC1404BLVersion
        {
            get { return _xmc1404BLVersion; }
            set { SetPropertyValue(ref _xmc1404BLVersion, value); }
        }

       

        ProgressMessage _status;
        public ProgressMessage Status
        {
            get { return _status; }
            set { _status = value; }
        }
        BP74EFWConfiguration _configuration;
        public BP74EFWConfiguration FWConfiguration
        {
            get { return _configuration; }
            set { _configuration = value; }
        }
        BMCFWUpdateStatus _bmcStatus;
        public BMCFWUpdateStatus BMCStatus
        {
            get
            {
                return _bmcStatus;
            }
            set
            {
                _bmcStatus = value;
            }
        }
        BP74EFeatureGridRow _bmcStatusRow;
        public BP74EFeatureGridRow BMCStatusRow
        {
            get
            {
                return _bmcStatusRow;
            }
            // The internal setter means only code in this assembly can replace the BMC row, while
            // anyone can read it.
            internal set
            {
                _bmcStatusRow = value;
            }
        }

        BP74EFeatureGridRow _pmuRow;
        public BP74EFeatureGridRow PMUStatus
        {
            get
            {
                return _pmuRow;
            }
            set
            {
                _pmuRow = value;
            }
        }
        /// <summary>
        /// Status is the only field given a value at construction, a message with empty text, so
        /// reading it right away returns an object rather than null. Every other field starts null.
        /// </summary>
        public BP74EFWUpdateFeature() 
        { 
            _status = new ProgressMessage(string.Empty);
        }
    }
}
