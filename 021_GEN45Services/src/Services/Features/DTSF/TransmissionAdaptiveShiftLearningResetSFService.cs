using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Services;
using Common;
using CommServices.Services.Comms;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GEN45Services.Services.Features.DTSF
{
    /// <summary>
    /// Adaptive shift fast learn reset feature.
    /// </summary>
    internal partial class TransmissionAdaptiveShiftLearningResetSFService : DTSFService
    {
        #region Private Variables
        /// <summary>
        /// Holds the index of the most recently chosen e-axle option.
        /// </summary>
        public int _selectedEAxle = 0;

        private DTSFDropdownInput _eAxleDropdown;
        private string _className;
        private readonly IDialogService _dialogService;
        private bool _doRoutine;

        #endregion

        #region Public Properties
        // ResetCommand
        public IRelayCommand<object> ResetCommand { get; private set; }

        #endregion

        #region Constructors
        public TransmissionAdaptiveShiftLearningResetSFService(string featureId, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            string methodName = nameof(TransmissionAdaptiveShiftLearningResetSFService);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DBG))
            {
                MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, new List<Common.Models.Argument>()
                {
                    new Common.Models.Argument()
                    {
                        Name = nameof(featureId),
                        Value = featureId,
                        Type = nameof(String)
                    },
                });
            }

            // _className is assigned only here, after the first log call.
            _className = methodName;

            // initializing commands.
            ResetCommand = new RelayCommandBase<object>(new Action<object>(Execute_ResetCommand), new Predicate<object>(CanExecute_ResetCommand));
            // If no dialog service is registered, _dialogService stays null.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IDialogService dialogService))
            {
                _dialogService = dialogService;
            }

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, null);

        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Read initial state.
        /// </summary>
        /// <returns>DTSFFeature</returns>
        public override DTSFFeature ReadInitialState()
        {
            string methodName = nameof(ReadInitialState);
            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);
            DTSFFeature feature = base.ReadInitialState();

            // Hacking the run button so you can perform the reset without a save.
            DTSFInput clearButtonInput = null;

            // Now try to grab the footer section and the folder structure and the reset button.
            DTSFFooterSection footerSection = _feature.Sections.Find(sec => sec.Type == DTSFFeatureSectionType.Footer) as DTSFFooterSection;
            if (footerSection != null)
            {
                // The footer's "RunButton" is bound to the reset command. This lets the reset run
                // without a prior save. If the button or footer is absent, the feature is returned
                // unchanged.
                clearButtonInput = footerSection.Items.Find(e => e.Id == "RunButton");

                // if render stuff
                if (clearButtonInput != null)
                {
                    clearButtonInput.PerformActionCommand = this.ResetCommand;
                }
            }


            // Done & Done
            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, null, new Common.Models.ReturnValue()
            {
                Type = nameof(ReturnValue),
                Value = feature
            });
            return feature;
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Populates the output grid, sets its visibility.
        /// </summary>
        /// <param name="sectionMetadata"></param>
        protected override void PopulateOutputSection(DTSFSectionMetadata sectionMetadata)
        {
            string methodName = nameof(PopulateOutputSection);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DBG))
            {
                MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, new List<Common.Models.Argument>()
                {
                    new Common.Models.Argument()
                    {
                        Name = nameof(sectionMetadata),
                        Value = sectionMetadata,
                        Type = nameof(DTSFSectionMetadata)
                    }
                });
            }

            try
            {
                // No output section is added when the metadata has no outputs. ProcessOutputs then
                // finds no grid section.
                if (sectionMetadata.Outputs.Count > 0)
                {
                    // Create a post data grid section.
                    DTSFInputSection outputSection = new DTSFInputSection()
                    {
                        Type = DTSFFeatureSectionType.PostDataGrid,
                        DisplayOrder = 5,
                        Inputs = new List<DTSFInput>(),
                        IsVisible = false
                    };

                    // add output inputs to this section
                    foreach (DTSFInputMetadata outputMetadata in sectionMetadata.Outputs)
                    {
                        // PopulateInput is called for each output, so a dropdown among the outputs
                        // can also be captured here.
                        DTSFInput outputInput = PopulateInput(outputMetadata, sectionMetadata);
                        outputSection.Inputs.Add(outputInput);
                    }

                    // add output section to the feature
                    _feature.Sections.Add(outputSection);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERR, methodName, _className, methodName, null, null, ex);
            }

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);
        }

        /// <summary>
        /// Populate DTSFGridInput object. Here we are providing our own implementation.
        /// </summary>
        /// <param name="inputMetadata">DTSFInputMetadata</param>
        /// <returns>DTSFInput</returns>
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            string methodName = nameof(PopulateGridInput);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DBG))
            {
                MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, new List<Common.Models.Argument>()
                {
                    new Common.Models.Argument()
                    {
                        Name = nameof(inputMetadata),
                        Value = inputMetadata,
                        Type = nameof(DTSFInputMetadata),
                    },
                });
            }

            try
            {
                // Do some things we immediately know, create the grid item.
                if (inputMetadata != null)
                {
                    // Create a basic Grid Input
                    DTSFGRidInput gridInput = base.PopulateGridInput(inputMetadata) as DTSFGRidInput;

                    // Okay here we know what rows we need for it 
                    if (inputMetadata.Inputs.Count > 0)
                    {
                        // For Each of the inputs we will go through and it always be some nice subset.
                        foreach (DTSFInputMetadata gridItemMetadata in inputMetadata.Inputs.OrderBy(child => child.DisplayOrder).ToList())
                        {
                            // Create the Grid Item.
                            gridInput.Items.Add(new GridItem()
                            {
                                Id = gridItemMetadata.Id,
                                Name = _metadataService.TranslationMetadata.Get(gridItemMetadata.TextMnemonic),
                                Value = String.Empty
                            });
                        }
                    }

                    // Now we need to run through the columns and bind the ones we know.
                    foreach (DTSFGridColumnInfo column in gridInput.Columns)
                    {
                        // Columns are matched by translated header text. A translation change to
                        // these mnemonics leaves a column unbound.
                        if (column.Name == _metadataService.TranslationMetadata.Get("TRANSAHL_GRID_COL_VALUE"))
                        {
                            // Here we will set the property name
                            column.BindingPropertyName = "Value";
                        }
                        else if (column.Name == _metadataService.TranslationMetadata.Get("TRANSAHL_GRID_COL_UNIT"))
                        {
                            column.BindingPropertyName = "Unit";
                        }
                        else if (column.Name == _metadataService.TranslationMetadata.Get("TRANSAHL_GRID_COL_STATUS"))
                        {
                            column.BindingPropertyName = "Status";
                        }
                    }
                    MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, null, new Common.Models.ReturnValue()
                    {
                        Type = nameof(DTSFGRidInput),
                        Value = gridInput
                    });

                    // Done, don't need anything else since we are setting the grid input items in the Update Routine
                    return gridInput;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERR, methodName, _className, methodName, null, null, ex);
            }

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);
            // Returned when inputMetadata is null or when building the grid throws.
            return null;
        }

        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            DTSFInput returnInput = base.PopulateInput(inputMetadata, sectionMetadata);

            // The Id "EAxleDropdown" must match the dropdown Id in the metadata. Without a match
            // no dropdown is captured, and the reset can never execute.
            if (returnInput is DTSFDropdownInput dropdown && dropdown.Id == "EAxleDropdown")
            {
                _eAxleDropdown = dropdown;
            }

            return returnInput;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// The Reset Command Logic.
        /// </summary>
        /// <param name="param">passed parameters.</param>
        private async void Execute_ResetCommand(object param)
        {
            string methodName = nameof(Execute_ResetCommand);
            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);

            // Get the current selected index of the E-axel option.
            if (_eAxleDropdown != null && _eAxleDropdown.SelectedOption != null && !_doRoutine)
            {
                // The option index, not its text, chooses the axle, so the dropdown options must
                // stay in front, middle order.
                _selectedEAxle = _eAxleDropdown.SelectedOption.Index;

                // Bring the status area into view.
                BringStatusSectionIntoView();

                // The routine's controller calls run off the calling thread, so the UI stays
                // responsive while the controller works.
                ButtonResetRoutine_Clicked(_selectedEAxle);
            }

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);

        }

        /// <summary>
        /// Determines if the reset button is valid.
        /// </summary>
        /// <param name="obj">object.</param>
        /// <returns>True or False</returns>
        private bool CanExecute_ResetCommand(object obj)
        {
            string methodName = nameof(CanExecute_ResetCommand);
            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);

            bool canExecute = false;

            canExecute = _eAxleDropdown != null && _eAxleDropdown.SelectedOption != null && !_doRoutine;

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, null, new Common.Models.ReturnValue()
            {
                Type = nameof(Boolean),
                Value = canExecute
            });

            return canExecute;
        }

        /// <summary>
        /// The start clicked implementation.
        /// </summary>
        private async void ButtonResetRoutine_Clicked(int selectedEAxleId)
        {
            string methodName = nameof(ButtonResetRoutine_Clicked);
            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);

            try
            {
                // Set the routine running variable to true.
                _doRoutine = true;

                // Determine which eAxle we need to reset.
                // 0 = eAxle1 and 1 = eAxle2
                switch (selectedEAxleId)
                {
                    case 0:
                        await PerformFrontEAxleReset();
                        break;
                    case 1:
                        await PerformMiddleEAxleReset();
                        break;
                    default:
                        MsgLogger.Instance.WriteLine(LogLevel.ERR, methodName, _className, methodName, null, new Common.Models.ReturnValue()
                        {
                            Type = nameof(String),
                            Value = selectedEAxleId
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                // Set the routine running variable to false.
                _doRoutine = false;

                MsgLogger.Instance.WriteLine(LogLevel.ERR, methodName, _className, methodName, null, null, ex);
            }

            // Set the routine running variable to false.
            _doRoutine = false;

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);
        }

        /// <summary>
        /// Performs the specific eAxle reset.
        /// </summary>
        private async Task<bool> PerformFrontEAxleReset()
        {
            string methodName = nameof(PerformFrontEAxleReset);
            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);

            try
            {
                // Each reset takes this sequence: save pending data, run the reset routine, save
                // again, run the read routine, copy the results into the grid, then save once
                // more. A non-zero return code at either routine step stops the sequence and shows
                // a translated error dialog.
                UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Executing");

                // Save the current data because we use the same data session for everything.
                await (_dataService as GEN45DataService).DisplaySaveChangesMessage(true, _metadataService.TranslationMetadata.Get("BTN_SC_ONLY_SCREEN"), _metadataService.TranslationMetadata.Get("DATA_SAVE_MSG_2"), 15000);

                // Now run the reset
                Dictionary<string, object> routine = new Dictionary<string, object>();
                routine.Add("&EAxle_Pos", 0);
                // Run routine.
                RoutineResponse routineResponse = await Task.Run(() => _dataService.Execute(ButtonResetRoutine_RunID, routine));

                // A return code of 0 means success. Any other code is mapped through HandleError
                // to a status mnemonic, and that mnemonic is shown in the dialog.
                if (routineResponse.ReturnCode == 0)
                {
                    UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Refreshing status display");

                    // Save the current data because we use the same data session for everything.
                    await (_dataService as GEN45DataService).DisplaySaveChangesMessage(true, _metadataService.TranslationMetadata.Get("BTN_SC_ONLY_SCREEN"), _metadataService.TranslationMetadata.Get("DATA_SAVE_MSG_1"), 15000);

                    // Now run the read routine so we can update the UI.
                    RoutineResponse readResponse = await Task.Run(() => _dataService.Execute(ButtonReadRoutine_RunID));
                    if (readResponse.ReturnCode == 0)
                    {
                        RoutineProperties properties = (_dataService as GEN45DataService).GetRoutineProperties(ButtonReadRoutine_RunID);

                        // Update the results that we just read.
                        ProcessOutputs(readResponse, properties, "ActuatorCalPacket");

                        // Save the current data because we use the same data session for everything.
                        await (_dataService as GEN45DataService).DisplaySaveChangesMessage(true, _metadataService.TranslationMetadata.Get("BTN_SC_ONLY_SCREEN"), _metadataService.TranslationMetadata.Get("DATA_READ_MSG"), 15000);

                        UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Execution successful");

                        return true;
                    }
                    // show a dialog saying there was a problem running this reset.
                    _doRoutine = false;
                    UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Execution failed");

                    // The read routine's return code drives the dialog text in this branch.
                    string statusMnemonic = HandleError(readResponse.ReturnCode);

                    // Show a dialog to the user letting them know the command failed.
                    IDialogContext dialogData = new DialogContext(_metadataService.TranslationMetadata.Get(statusMnemonic), MessageType.Information, ResultSelectionOptions.Ok, DialogResult.Ok)
                    {
                        Title = _metadataService.TranslationMetadata.Get("CC2_TITLE")
                    };

                    // create the dialog
                    IDialog dialog = _dialogService.CreateDialog(dialogData);
                    // The dialog offers only an Ok option, so it is closed explicitly after the
                    // user confirms.
                    if (dialog.ShowDialog() == DialogResult.Ok)
                    {
                        // Close the dialog
                        dialog.Close();
                    }
                }
                else
                {
                    // show a dialog saying there was a problem running this reset.
                    _doRoutine = false;
                    UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Execution failed");

                    // The reset routine's return code drives the dialog text in this branch.
                    string statusMnemonic = HandleError(routineResponse.ReturnCode);

                    // Show a dialog to the user letting them know the command failed.
                    IDialogContext dialogData = new DialogContext(_metadataService.TranslationMetadata.Get(statusMnemonic), MessageType.Information, ResultSelectionOptions.Ok, DialogResult.Ok)
                    {
                        Title = _metadataService.TranslationMetadata.Get("CC2_TITLE")
                    };

                    // create the dialog
                    IDialog dialog = _dialogService.CreateDialog(dialogData);
                    if (dialog.ShowDialog() == DialogResult.Ok)
                    {
                        // Close the dialog
                        dialog.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _doRoutine = false;
                UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Execution failed");

                MsgLogger.Instance.WriteLine(LogLevel.ERR, methodName, _className, methodName, null, null, ex);
            }

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);
            return false;
        }

        /// <summary>
        /// Executes the Middle Axle Reset.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> PerformMiddleEAxleReset()
        {
            string methodName = nameof(PerformFrontEAxleReset);
            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);

            try
            {
                UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Executing");

                // Save the current data because we use the same data session for everything.
                await (_dataService as GEN45DataService).DisplaySaveChangesMessage(true, _metadataService.TranslationMetadata.Get("BTN_SC_ONLY_SCREEN"), _metadataService.TranslationMetadata.Get("DATA_SAVE_MSG_2"), 15000);

                // Now run the reset
                Dictionary<string, object> routine = new Dictionary<string, object>();
                routine.Add("&EAxle_Pos", 0);
                // Run routine.
                RoutineResponse routineResponse = await Task.Run(() => _dataService.Execute(RearResetRoutine_RunID, routine));

                if (routineResponse.ReturnCode == 0)
                {
                    UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Refreshing status display");

                    // Save the current data because we use the same data session for everything.
                    await (_dataService as GEN45DataService).DisplaySaveChangesMessage(true, _metadataService.TranslationMetadata.Get("BTN_SC_ONLY_SCREEN"), _metadataService.TranslationMetadata.Get("DATA_SAVE_MSG_1"), 15000);

                    // Now run the read routine so we can update the UI.
                    RoutineResponse readResponse = await Task.Run(() => _dataService.Execute(RearOutputRoutine_RunID, routine));
                    if (readResponse.ReturnCode == 0)
                    {
                        RoutineProperties properties = (_dataService as GEN45DataService).GetRoutineProperties(RearOutputRoutine_RunID);

                        // Update the results that we just read.
                        ProcessOutputs(readResponse, properties, "ButtonReadPacket");

                        // Save the current data because we use the same data session for everything.
                        await (_dataService as GEN45DataService).DisplaySaveChangesMessage(true, _metadataService.TranslationMetadata.Get("BTN_SC_ONLY_SCREEN"), _metadataService.TranslationMetadata.Get("DATA_READ_MSG"), 15000);

                        UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Execution successful");

                        return true;
                    }
                    // show a dialog saying there was a problem running this reset.
                    _doRoutine = false;
                    UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Execution failed");

                    string statusMnemonic = HandleError(readResponse.ReturnCode);

                    // Show a dialog to the user letting them know the command failed.
                    IDialogContext dialogData = new DialogContext(_metadataService.TranslationMetadata.Get(statusMnemonic), MessageType.Information, ResultSelectionOptions.Ok, DialogResult.Ok)
                    {
                        Title = _metadataService.TranslationMetadata.Get("CC2_TITLE")
                    };

                    // create the dialog
                    IDialog dialog = _dialogService.CreateDialog(dialogData);
                    if (dialog.ShowDialog() == DialogResult.Ok)
                    {
                        // Close the dialog
                        dialog.Close();
                    }
                }
                else
                {
                    // show a dialog saying there was a problem running this reset.
                    _doRoutine = false;
                    UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Execution failed");

                    string statusMnemonic = HandleError(routineResponse.ReturnCode);

                    // Show a dialog to the user letting them know the command failed.
                    IDialogContext dialogData = new DialogContext(_metadataService.TranslationMetadata.Get(statusMnemonic), MessageType.Information, ResultSelectionOptions.Ok, DialogResult.Ok)
                    {
                        Title = _metadataService.TranslationMetadata.Get("CC2_TITLE")
                    };

                    // create the dialog
                    IDialog dialog = _dialogService.CreateDialog(dialogData);
                    if (dialog.ShowDialog() == DialogResult.Ok)
                    {
                        // Close the dialog
                        dialog.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _doRoutine = false;
                UpdateTestStatus($"{nameof(TransmissionAdaptiveShiftLearningResetSFService)}:  Execution failed");

                MsgLogger.Instance.WriteLine(LogLevel.ERR, methodName, _className, methodName, null, null, ex);
            }

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);
            return false;
        }

        /// <summary>
        /// Process the outputs from executing a routine.
        /// </summary>
        /// <param name="routineResponse">Routine Response.</param>
        /// <param name="properties">Properties.</param>
        /// <param name="routineIdentifier">Routine identifier to complete the update for.</param>
        private void ProcessOutputs(RoutineResponse routineResponse, RoutineProperties properties, string routineIdentifier)
        {
            string methodName = nameof(ProcessOutputs);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DBG))
            {
                MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, new List<Common.Models.Argument>()
                {
                    new Common.Models.Argument()
                    {
                        Name = nameof(routineResponse),
                        Value = routineResponse,
                        Type = nameof(RoutineResponse)
                    },
                        new Common.Models.Argument()
                    {
                        Name = nameof(properties),
                        Value = properties,
                        Type = nameof(RoutineProperties)
                    },
                        new Common.Models.Argument()
                    {
                        Name = nameof(routineIdentifier),
                        Value = routineIdentifier,
                        Type = nameof(String)
                    }
                });


            }

            try
            {
                // find the section that we need.
                DTSFFeatureSection section = _feature.Sections.Find(sec => sec.Type == DTSFFeatureSectionType.PostDataGrid);
                if (section is DTSFInputSection dataInput)
                {
                    // Determine the RoutineId for where we are going to put these outputs and then -
                    string routineId = routineIdentifier == "ActuatorCalPacket" ? "ActuatorCalGrid" : "ButtonReadGrid";


                    // hide the others and show the one that we are reading. This keeps us from creating the boilerplate grid inputs everytime.
                    foreach (DTSFGRidInput input in dataInput.Inputs.Where(e => e is DTSFGRidInput))
                    {
                        // if the id we are working on is not the id of the output, hide it.
                        if (input.Id != routineId)
                        {
                            input.IsVisible = false;
                        }
                        else
                        {
                            // It matches, show it now & determine if we need to update anything.
                            input.IsVisible = true;

                            // Only the visible grid's items are refreshed, so values in a hidden
                            // grid keep whatever they showed from an earlier read.
                            UpdateGridItems(input, routineResponse, properties);
                        }
                    }
                }

                // The post-data grid section is shown once outputs have been processed.
                section.IsVisible = true;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERR, methodName, _className, methodName, null, null, ex);
            }

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);

        }

        /// <summary>
        /// Update the grid items.
        /// </summary>
        /// <param name="gridInput">DTSFGRidInput to update.</param>
        /// <param name="routineResponse">Routine Response.</param>
        /// <param name="properties">Routine Properties.</param>
        private void UpdateGridItems(DTSFGRidInput gridInput, RoutineResponse routineResponse, RoutineProperties properties)
        {
            string methodName = nameof(UpdateGridItems);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DBG))
            {
                MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, new List<Common.Models.Argument>()
                {
                    new Common.Models.Argument()
                    {
                        Name = nameof(gridInput),
                        Value = gridInput,
                        Type = nameof(DTSFGRidInput)
                    },
                        new Common.Models.Argument()
                    {
                        Name = nameof(routineResponse),
                        Value = routineResponse,
                        Type = nameof(RoutineResponse)
                    },
                        new Common.Models.Argument()
                    {
                        Name = nameof(properties),
                        Value = properties,
                        Type = nameof(RoutineProperties)
                    }
                });


            }

            try
            {
                foreach (GridItem gridItem in gridInput.Items)
                {
                    // Find the matching parameter value.
                    ParameterValue parameterValue = routineResponse.OutputArg.Find(e => e.Id == gridItem.Id);
                    // The grid item Id must match both the output argument Id in the response and
                    // the one in the routine properties. If an item has no match, its value is
                    // left as is.
                    RoutineArg outputArg = properties.OutputArgs.Find(e => e.Id == gridItem.Id);
                    if (parameterValue != null)
                    {
                        // Unit text is compared as a string, so it must be "PERCENT" exactly. For
                        // example, a raw value of 4250 becomes 42.50.
                        if (outputArg.Properties.Unit.ToString() == "PERCENT")
                        {
                            gridItem.Value = Math.Round((Convert.ToDouble(parameterValue.Value) / 100), 2).ToString("F2");
                        }
                        else
                        {
                            gridItem.Value = parameterValue.Value.ToString();
                        }
                    }

                    // The unit is set from the routine properties even when the response has no
                    // value for the item, so a row can show a unit with an empty value.
                    if (outputArg != null)
                    {
                        gridItem.Unit = outputArg.Properties.Unit.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERR, methodName, _className, methodName, null, null, ex);
            }

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName);
        }

        /// <summary>
        /// Handle the error codes.
        /// </summary>
        /// <param name="returnCode">Return code.</param>
        /// <returns>String.</returns>
        private string HandleError(int returnCode)
        {
            string methodName = nameof(HandleError);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DBG))
            {
                MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, new List<Common.Models.Argument>()
                {
                    new Common.Models.Argument()
                    {
                        Name = nameof(returnCode),
                        Value = returnCode,
                        Type = nameof(Int32)
                    }
                });


            }

            // Falls back to this mnemonic when the metadata has no status display section or no
            // status entry for the return code.
            string returnValue = "DEV_STATUS_UNKNOWN_VALUE";

            DTSFSectionMetadata statusSection = _metadata.SectionInfo.Find(sec => sec.Type == DTSFFeatureSectionType.StatusDisplay);
            if (statusSection != null)
            {
                // Status entries are matched by exact return code. Only the first entry with that
                // key is used.
                StatusInfoMetadata statusInfo = statusSection.StatusInfo.Find(e => e.Key == returnCode);
                if (statusInfo != null)
                {
                    returnValue = statusInfo.Mnemonic;
                }
            }

            MsgLogger.Instance.WriteLine(LogLevel.DBG, methodName, _className, methodName, null, new Common.Models.ReturnValue()
            {
                Type = nameof(String),
                Value = returnValue
            });
            return returnValue;
        }

        #endregion
    }
}
