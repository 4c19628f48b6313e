/*
 * Presents one feature section as a named container of row view models. The constructor only
 * records the section and its name; the rows are turned into child view models each time a load is
 * requested, and a reset empties them again. Grid rows become grid view models that are loaded at
 * once, name/value rows become parameter view models built from their Parameter, and array rows
 * become array view models. Any other row type is logged as a warning and skipped.
 */
using System;
using System.Collections.Generic;
using Applications.Core;
using Common;
using Common.Models;
using BraviMex.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents container display view model for a BP74EFeatureSection
    /// </summary>
    public class BP74EDisplaySectionViewModel : BP74EDisplayElementViewModel
    {
        private string _className = "BP74EDisplaySectionViewModel";

        /// <summary>
        /// Created empty in the constructor and filled only by OnLoadRequested.
        /// </summary>
        public ContainerViewModel<BP74EDisplayElementViewModel> Content { get; private set; }

        public string Name { get; private set; }

        private BP74EFeatureSection _currentFeatureSection = null;

        /// <summary>
        /// Initializes an instance of BP74EDisplaySectionViewModel
        /// </summary>
        public BP74EDisplaySectionViewModel(BP74EFeatureSection featureSection, int displayOrder = 0)
        {
            ViewModelType = nameof(BP74EDisplaySectionViewModel);

            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.DEBUG))
            {
                List<Argument> functionParams = new List<Argument>
                {
                    new Argument()
                    {
                        Name = nameof(featureSection),
                        Value = featureSection,
                        Type = nameof(BP74EFeatureSection)
                    },
                    new Argument()
                    {
                        Name = nameof(displayOrder),
                        Value = displayOrder,
                        Type = "int"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, ViewModelType, functionParams), LogLevel.DEBUG);
            }

            DisplayOrder = displayOrder;

            Content = new ContainerViewModel<BP74EDisplayElementViewModel>();

            _currentFeatureSection = featureSection;
            // featureSection must not be null, because its Name is read here.
            Name = _currentFeatureSection.Name;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, ViewModelType), LogLevel.DEBUG);
        }

        protected override void OnLoadRequested()
        {
            string functionName = nameof(OnLoadRequested);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName), LogLevel.DEBUG);

            base.OnLoadRequested();

            // Cleared first so that a repeated load rebuilds the list instead of appending a
            // second copy of every row.
            Content.Items.Clear();

            if (_currentFeatureSection != null)
            {
                // Children are added in the section's enumeration order, each carrying its row's
                // own DisplayOrder.
                foreach (BP74EFeatureRow featureRow in _currentFeatureSection.Rows)
                {
                    // Grid
                    BP74EFeatureGridRow grid = featureRow as BP74EFeatureGridRow;
                    // The type tests run grid first, then name/value, then array, so a row that
                    // matches more than one type is handled by the first match.
                    if(grid != null)
                    {
                        BP74EGridViewModel gridVm = new BP74EGridViewModel(grid, grid.DisplayOrder);
                        // Only grid children are loaded here; parameter and array view models are
                        // added without a Load call.
                        gridVm.Load();
                        Content.Items.Add(gridVm);
                    }
                    else
                    {
                        // Parameter
                        BP74ENameValueRow parameter = featureRow as BP74ENameValueRow;
                        if (parameter != null)
                        {
                            Content.Items.Add(new BP74EParameterViewModel(parameter.Parameter, parameter.DisplayOrder));
                        }
                        else
                        {
                            // Array
                            BP74EFeatureArrayRow array = featureRow as BP74EFeatureArrayRow;
                            if (array != null)
                            {
                                Content.Items.Add(new BP74EArrayViewModel(array, array.DisplayOrder));
                            }
                            else
                            {
                                // An unknown row type produces no child, so the section shows only
                                // the rows it could map.
                                MsgLogger.Instance.LogMeassage($"BP74E: FeatureRow of type {featureRow.Type.ToString()} not handled", LogLevel.WARN);
                            }
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);
        }

        protected override void OnResetRequested()
        {
            string functionName = nameof(OnResetRequested);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName), LogLevel.DEBUG);

            base.OnResetRequested();

            // Only the children are dropped; the stored section is kept, so a later load request
            // rebuilds them from the same rows.
            Content.Items.Clear();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);
        }
    }
}
