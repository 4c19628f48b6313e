/*
 * Relays user edits from row controls to whoever subscribes, through a single shared instance.
 * Each of the three Onxxx methods packs its parameter ID and value into a new one-entry dictionary
 * and raises its own event: DataChanged, FccConfigurationModifiedValue or modifiedParamValue. With
 * no subscribers, the event is simply not raised. The entry trace with arguments is built only
 * when trace logging is enabled; the exit trace is always passed to WriteLine.
 */
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Event Mediator
    /// </summary>
    public class Mediator
    {
        private string _className = "Mediator";
        private static Mediator _instance;

        /// <summary>
        ///  Instance of Mediator
        /// </summary>
        public static Mediator Instance
        {
            get
            {
                // Created on first access to Instance and reused for every later access.
                if (_instance == null)
                {
                    _instance = new Mediator();
                }
                return _instance;
            }
        } 

        /// <summary>
        /// Data change event
        /// </summary>
        public event EventHandler<Dictionary<string, object>> DataChanged;

        /// <summary>
        /// Called by row view models, for example NameValueButtonRowModelVM with a 1 or 0 value,
        /// and raises DataChanged.
        /// </summary>
        public void OnButtonClicked(string parameterId, object buttonValue)
        {
            var strMethodName = "OnButtonClicked";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arg = new List<Argument>()
                    {
                        new Argument{Name="parameterId", Value=parameterId, Type="string"},
                        new Argument{Name="buttonValue", Value=buttonValue, Type="object"},
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className, strMethodName, arg), LogLevel.TRACE);
            }
            // A fresh dictionary per call, so subscribers never see entries from an earlier event.
            var eventData = new Dictionary<string, object>();
            // Dictionary.Add throws ArgumentNullException for a null key, so a null parameterId
            // stops the method before the event is raised.
            eventData.Add(parameterId ,buttonValue);
            DataChanged?.Invoke(this, eventData);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, strMethodName), LogLevel.TRACE);
        }

        public event EventHandler<Dictionary<string, object>> FccConfigurationModifiedValue;

        /// <summary>
        /// Same pattern as OnButtonClicked, but it raises FccConfigurationModifiedValue.
        /// </summary>
        public void OnModifyValueFCCCOnfiguration(string parameterId, object modifiedValue)
        {
            var strMethodName = "OnModifyValueFCCCOnfiguration";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arg = new List<Argument>()
                    {
                        new Argument{Name="parameterId", Value=parameterId, Type="string"},
                        new Argument{Name="modifiedValue", Value=modifiedValue, Type="object"},
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className, strMethodName, arg), LogLevel.TRACE);
            }
            var eventData = new Dictionary<string, object>();
            eventData.Add(parameterId, modifiedValue);
            FccConfigurationModifiedValue?.Invoke(this, eventData);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, strMethodName), LogLevel.TRACE);
        }

        public event EventHandler<Dictionary<string, object>> modifiedParamValue;

        /// <summary>
        /// Same pattern again, raising modifiedParamValue. The value is passed through as received,
        /// without conversion.
        /// </summary>
        public void OnNumericIncreaseButtonClicked(string parameterId, object numeriTextValue)
        {
            var strMethodName = "OnNumericIncreaseButtonClicked";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arg = new List<Argument>()
                    {
                        new Argument{Name="parameterId", Value=parameterId, Type="string"},
                        new Argument{Name="numeriTextValue", Value=numeriTextValue, Type="object"},
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className, strMethodName, arg), LogLevel.TRACE);
            }
            var eventData = new Dictionary<string, object>();
            eventData.Add(parameterId, numeriTextValue);
            modifiedParamValue?.Invoke(this, eventData);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, strMethodName), LogLevel.TRACE);
        }
    }
}
