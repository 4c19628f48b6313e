/*
 * Represents one node of a parameter tree for the view: it wraps an IParameter, holds child nodes
 * and UI state such as expansion and selection, and keeps original and ECM values. Property
 * setters go through the base SetPropertyValue, which runs OnValidateProperty. For ECMValue, that
 * override passes the proposed value to ValueValidating subscribers and returns the result they
 * leave. Subscribers are stored in one delegate field that is updated without locks and is never
 * null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SimServices.Models;
using BaseServices.Models;
using Applications.Core;
using Common;
using Common.Models;

namespace EltaNia.Models.Feature
{
    public class FnPElement : ObservableObject, IFnPElement
    {
        #region Variables
        /// <summary>
        /// Runs during construction, so ReflectedType gives FnPElement's full type name, which is
        /// used as the class name in log messages.
        /// </summary>
        private string m_ClassName = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.ToString();

        private string m_ToolTip;
        private bool m_IsLocked;

        /// <summary>
        /// Stays null until assigned; FnPTree checks for null or empty before descending into it.
        /// </summary>
        private List<IFnPElement> m_ChildElements; 
        private string m_ValidationRegex;
        private string m_OriginalValue;
        private string m_ECMValue;
        private ParameterValueChangeHandler m_ValueValidatingHandler;
        #endregion

        #region Constructor
        public FnPElement()
        {
            // Nodes start as expandable unless CanExpand is later cleared.
            m_CanExpand = true;
            // A no-op delegate keeps the field non-null, so OnValidateProperty can invoke it with
            // no null check even when nobody subscribed.
            m_ValueValidatingHandler = (sender, args) => { };
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// This event is raised when the ViewModel validates a Adjustment of a property value.
        /// </summary>
        public event ParameterValueChangeHandler ValueValidating
        {
            // Compare-and-swap loop: it reads the current handler and combines it with the new
            // one. It publishes the result only if the field still holds what was read, and
            // otherwise retries, so concurrent subscriptions are not lost.
            add
            {
                ParameterValueChangeHandler handler;
                do
                {
                    handler = m_ValueValidatingHandler;
                    var newHandler = (ParameterValueChangeHandler)Delegate.Combine(handler, value);
                    if (ReferenceEquals(Interlocked.CompareExchange(ref m_ValueValidatingHandler, newHandler, handler), handler)) break;
                } while (true);
            }
            // Mirrors add. Delegate.Remove returns the remaining list, which still holds the
            // initial no-op, so the field never becomes null.
            remove
            {
                ParameterValueChangeHandler handler;
                do
                {
                    handler = m_ValueValidatingHandler;
                    var newHandler = (ParameterValueChangeHandler)Delegate.Remove(handler, value);
                    if (ReferenceEquals(Interlocked.CompareExchange(ref m_ValueValidatingHandler, newHandler, handler), handler)) break;
                } while (true);
            }
        }

        public string FullPath { get; set; }
        public bool IsFeature { get; set; }
        public bool DisplayECMValue { get; set; }
        public IParameter Parameter { get; set; }
        public bool Adjustable { get; set; }
        #endregion

        #region Public Observable Properties
        private bool m_IsVisible;
        public bool IsVisible
        {
            get { return m_IsVisible; }
            internal set { SetPropertyValue(ref m_IsVisible, value, true, "IsVisible", false); }
        }

        private bool m_IsExpanded;
        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set { SetPropertyValue(ref m_IsExpanded, value, true, "IsExpanded", false); }
        }

        /// <summary>
        /// Starts true, unlike IsExpanded, which starts false.
        /// </summary>
        private bool m_IsExpandedRightPane = true;
        public bool IsExpandedRightPane
        {
            get { return m_IsExpandedRightPane; }
            set { SetPropertyValue(ref m_IsExpandedRightPane, value, true, "IsExpandedRightPane", false); }
        }

        private bool m_IsSelected;
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { SetPropertyValue(ref m_IsSelected, value, true, "IsSelected", false); }
        }

        private bool m_IsSelectedRightPane;
        public bool IsSelectedRightPane
        {
            get { return m_IsSelectedRightPane; }
            set { SetPropertyValue(ref m_IsSelectedRightPane, value, true, "IsSelectedRightPane", false); }
        }

        private bool m_CanExpand;
        public bool CanExpand
        {
            get { return m_CanExpand; }
            internal set { SetPropertyValue(ref m_CanExpand, value, true, "CanExpand", false); }
        }

        public string OriginalValue
        {
            get { return m_OriginalValue; }
            internal set { SetPropertyValue(ref m_OriginalValue, value, true, "OriginalValue", false); }
        }

        public string ECMValue
        {
            get { return m_ECMValue; }
            // ECMValue is the only property here that passes true as the last SetPropertyValue
            // argument. It is also the only one OnValidateProperty routes to ValueValidating
            // subscribers.
            set { SetPropertyValue(ref m_ECMValue, value, true, "ECMValue", true); }
        }

        public string ToolTip
        {
            get { return m_ToolTip; }
            internal set { SetPropertyValue(ref m_ToolTip, value, true, "ToolTip", false); }
        }

        public bool IsLocked
        {
            get { return m_IsLocked; }
            internal set { SetPropertyValue(ref m_IsLocked, value, true, "IsLocked", false); }
        }

        public List<IFnPElement> ChildElements
        {
            get { return m_ChildElements; }
            set { SetPropertyValue(ref m_ChildElements, value, true, "ChildElements", false); }
        }

        public string ValueValidationRegex
        {
            get { return m_ValidationRegex; }
            set { SetPropertyValue(ref m_ValidationRegex, value, true, "ValueValidationRegex", false); }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// This method is called to validate the ViewModel and the Model.
        /// </summary>
        protected override ValidationResult OnValidateProperty(string propertyName, object currentValue, object proposedValue)
        {
            //Diagnostics
            var methodName = "OnValidateProperty";
            // The entry argument list is built only when debug logging is enabled, so the
            // allocation is skipped otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                //Diagnostics
                List<Argument> inArgs = new List<Argument>()
                {
                    new Argument() {Name = "propertyName", Value = propertyName, Type = "System.String"},
                    new Argument() {Name = "currentValue", Value = currentValue, Type = "System.Object"},
                    new Argument() {Name = "proposedValue", Value = proposedValue, Type = "System.Object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, MethodInfo.In, m_ClassName,
                    methodName, inArgs), LogLevel.Debug);
            }

            // Initialize the return variable
            ValidationResult returnValue = null;

            // Proposed ECM values are judged outside this class by whoever subscribed to
            // ValueValidating.
            if (propertyName == "ECMValue")
            {
                //Raise the event to the outside 
                ParameterValueValidationEventArgs args = new ParameterValueValidationEventArgs(proposedValue, null);
                // The multicast delegate runs subscribers in subscription order, so a later one
                // can overwrite the Result set by an earlier one. With no subscribers, only the
                // no-op runs and Result keeps whatever the args constructor set.
                m_ValueValidatingHandler(this, args);
                returnValue = args.Result;
            }
            else
            {
                // Every property other than ECMValue keeps the base class validation.
                returnValue = base.OnValidateProperty(propertyName, currentValue, proposedValue);
            }

            //Diagnostics
            ReturnValue rv = new ReturnValue()
            {
                Type = "EltaNia.Models.Feature.FnPElement+ValidationResult",
                Value = returnValue
            };
            // The exit record carries the validation result whatever branch produced it.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, MethodInfo.Exit, m_ClassName,
                methodName, null, rv), LogLevel.Debug);

            return returnValue;
        }
        #endregion
    }
}
