/*
 * Wraps an existing DTSF input so it also carries an EVCCID text, two editable sub-parameters (OEM
 * short identifier, then VIN) and a command for sending to a controller. The constructor fills all
 * of this and copies identity and display settings from the given base input. Text and parameter
 * changes go through the base class's SetPropertyValue.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using EltaNia.Models.Feature.DTSF;
using Applications.Core;
using BaseServices.Models;
using CCU1Services.Services.Features.DTSF;
using CCU1Services.Services.Item.DTSF;

namespace CCU1Services.Services.DTSF {
    public class EVCCIDInput : DTSFInput {
        #region Fields

        private string _evccidText;

        private ObservableCollection<EVCCIDParameter> _parameters;

        private IRelayCommand<object> _sendToControllerCommand;

        #endregion Fields

        #region Properties

        public string EVCCIDText {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _evccidText; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { base.SetPropertyValue(ref _evccidText, value, nameof(EVCCIDText)); }
        }

        /// <summary>
        /// Filled once by the constructor with exactly two entries: index 0 is the OEM short
        /// identifier and index 1 is the VIN.
        /// </summary>
        public ObservableCollection<EVCCIDParameter> Parameters {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _parameters; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { base.SetPropertyValue(ref _parameters, value, nameof(Parameters)); }
        }

        /// <summary>
        /// Its setter is private and assigns directly, not through SetPropertyValue, so only the
        /// constructor sets it.
        /// </summary>
        public IRelayCommand<object> SendToControllerCommand {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sendToControllerCommand; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _sendToControllerCommand = value; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// A null baseInput throws a NullReferenceException at the first copied field, after the
        /// parameters have already been built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EVCCIDInput(string idValue, string oemValue, string vinValue,
            RelayCommandBase<object> sendCertificateCommand, DTSFInput baseInput,
            Dictionary<string, string> errorMessageCollection, IParameter valueParameter) {
            this.SendToControllerCommand = sendCertificateCommand;
            this.EVCCIDText = idValue;
            this.Parameters = new ObservableCollection<EVCCIDParameter>();
            // Both parameters share the same errorMessageCollection and valueParameter instances
            // and differ only in name, text and valid length (2 for OEM, 6 for VIN).
            this.Parameters.Add(new EVCCIDParameter {
                Name = ItemResources.OEM_Short_Identifier_Name,
                Text = oemValue,
                ErrorMessageCollection = errorMessageCollection,
                TextValidLength = 2,
                ValueParameter = valueParameter
            });
            this.Parameters.Add(new EVCCIDParameter {
                Name = ItemResources.VIN_Name,
                Text = vinValue,
                ErrorMessageCollection = errorMessageCollection,
                TextValidLength = 6,
                ValueParameter = valueParameter
            });
            // These seven assignments give this input the same Id, type, argument name,
            // visibility, default, action and display order as baseInput.
            this.Id = baseInput.Id;
            this.Type = baseInput.Type;
            this.ArgumentName = baseInput.ArgumentName;
            this.IsHidden = baseInput.IsHidden;
            this.DefaultValue = baseInput.DefaultValue;
            this.Action = baseInput.Action;
            this.DisplayOrder = baseInput.DisplayOrder;
        }

        #endregion Constructors
    }
}
