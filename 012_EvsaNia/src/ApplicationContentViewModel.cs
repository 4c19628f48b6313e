/*
 * A tab control view model that traces entry to and exit from selection changes and records the
 * first time it is selected.
 */
using Applications.Core;
using Common;
using Common.Models;
using SecurityServices;
using System;

namespace EvsaNia
{
    public class ApplicationContentViewModel : TabControlViewModel<CollectionItemViewModel>
    {
        private string _className = "ApplicationContentViewModel";
        private const string BEGIN_METHOD = "Entered ", END_METHOD = "Exiting ";
        public ApplicationContentViewModel() : base() { }

        private bool _isInitialized = false;
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            var methodName = "OnIsSelectedChanged";
            // The argument list is built only when trace logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argsList = new System.Collections.Generic.List<Argument>()
                {
                    new Argument
                    {
                        Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = nameof(Boolean)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, BEGIN_METHOD, _className, methodName, argsList, null, null), LogLevel.Trace);
            }

            // The base handler runs after the entry trace and before the first-selection check.
            base.OnIsSelectedChanged(currentIsSelectedValue);

            // _isInitialized turns true on the first selection and is never reset here, so later
            // selections skip this branch.
            if (!_isInitialized)
            {
                if (currentIsSelectedValue)
                {
 
                    _isInitialized = true;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, END_METHOD, _className, methodName), LogLevel.Trace);
        }
    }
}
