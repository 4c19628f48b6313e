using EltaNia.Models.Feature.DTSF;
using Applications.Core;
using MetadataServices.Metadata;

namespace VCCUServices.Services.Features.DTSF
{
    /// <seealso cref="DTSFInput" />
    public class IxdalinCCU : DTSFInput
    {
        /// <summary>
        /// Gets the certificate command.
        /// </summary>
        /// <value>The certificate command.</value>
        public IRelayCommand<object> SendCertificateCommand { get; private set; }
        /// <summary>
        /// Gets the factory reset command.
        /// </summary>
        /// <value>The factory reset command.</value>
        public IRelayCommand<object> FactoryResetCommand { get; private set; }
        private IMetadataService _metadataService = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="IxdalinCCU"/> class.
        /// </summary>
        /// <param name="sendCertificateCommand">The send certificate command.</param>
        /// <param name="factoryResetCommand">The factory reset command.</param>
        /// <param name="baseInput">The input.</param>
        /// <param name="metadataService">The metadata service.</param>
        public IxdalinCCU(RelayCommandBase<object> sendCertificateCommand, RelayCommandBase<object> factoryResetCommand, DTSFInput baseInput, IMetadataService metadataService)
        {
           
            // Only the listed base fields are copied from baseInput. Anything else on it keeps its
            // default value here.
            this.SendCertificateCommand = sendCertificateCommand;
            this.FactoryResetCommand = factoryResetCommand;

            this.Id = baseInput.Id;
            this.Type = baseInput.Type;
            this.ArgumentName = baseInput.ArgumentName;
            this.IsHidden = baseInput.IsHidden;
            this.DefaultValue = baseInput.DefaultValue;
            this.Action = baseInput.Action;
            this.DisplayOrder = baseInput.DisplayOrder;
            _metadataService = metadataService;
        }

        private string _ssn;
        /// <summary>
        /// Gets or sets the SSN.
        /// </summary>
        /// <value>The SSN.</value>
        public string SSN
        {
            get { return this._ssn; }
            set
            {
                this.SetPropertyValue(ref this._ssn, value);
                // VSSNEnabled is true only for a non-null SSN of exactly 8 characters. For
                // example, 7 or 9 characters leave it false.
                VSSNEnabled = (!string.IsNullOrEmpty(_ssn)) && (_ssn.Length == 8);
                // Validation runs again whenever the SSN changes, so an earlier match with VSSN is
                // checked afresh.
                ValidateVSSN();
            }
        }

        private string _vssn;
        /// <summary>
        /// Gets or sets the VSSN.
        /// </summary>
        /// <value>The VSSN.</value>
        public string VSSN
        {
            get { return this._vssn; }
            set
            {
                this.SetPropertyValue(ref this._vssn, value);
                ValidateVSSN();
            }
        }

        private void ValidateVSSN()
        {
            // A non-empty SSN under 8 characters is flagged straight away. Over 8 is not flagged
            // here; it only keeps VSSNEnabled false.
            if (!string.IsNullOrEmpty(_ssn) && _ssn.Length < 8)
            {
                SSNValidationErrorMessage = _metadataService.TranslationMetadata.Get("CCUCertificateInject_SSNFail");
            }
            else if (VSSNEnabled)
            {
                // An empty confirmation leaves the previous message in place rather than clearing
                // it.
                if (string.IsNullOrEmpty(_vssn))
                {
                    return;
                }
                if (_vssn.Length != 8)
                {
                    SSNValidationErrorMessage = _metadataService.TranslationMetadata.Get("CCUCertificateInject_SSNFail");
                }
                else if (SSN != VSSN)
                {
                    SSNValidationErrorMessage = _metadataService.TranslationMetadata.Get("CCUCertificateInject_SSNMatchFail");
                }
                else
                {
                    // The message is cleared only when both values are 8 characters and equal. A
                    // null message therefore means the pair is valid.
                    SSNValidationErrorMessage = null;
                }
            }
        }

        private bool _isSSNEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether [v SSN enabled].
        /// </summary>
        /// <value><c>true</c> if [v SSN enabled]; otherwise, <c>false</c>.</value>
        public bool VSSNEnabled
        {
            get { return this._isSSNEnabled; }
            set
            {
                this.SetPropertyValue(ref this._isSSNEnabled, value);
            }
        }

        private string _ssnValidationErrorMessage;
        /// <summary>
        /// Gets or sets the SSN validation error message.
        /// </summary>
        /// <value>The SSN validation error message.</value>
        public string SSNValidationErrorMessage
        {
            get { return _ssnValidationErrorMessage; }
            set { this.SetPropertyValue(ref _ssnValidationErrorMessage, value); }
        }
    }
}
