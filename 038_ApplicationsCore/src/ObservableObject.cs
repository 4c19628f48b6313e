/*
 * Gives view models a base that raises property change notifications, validates each assignment,
 * and can remember a property's original value so the object knows whether it is dirty and can
 * roll back. Derived setters call SetPropertyValue, which runs the OnValidateProperty hook and
 * keeps invalid results in a per-property cache. That cache is read by the IDataErrorInfo indexer
 * and by HasError. SetPropertyValue then updates the dirty-tracking dictionaries when asked,
 * assigns the field and raises notifications through the instance dispatcher, the global one, or
 * inline when neither is set. MarkClean and RollbackDirtyValues clear the tracked state, and a
 * side dictionary holds loosely typed attached properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public class ObservableObject : IObservableObject, INotifyPropertyChanged, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Starts with an empty delegate so the event can be raised without a null check even when
        /// nobody has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Invalid validation results keyed by property name; an entry is removed once a later
        /// assignment validates, so the count drives HasError.
        /// </summary>
        private readonly Dictionary<string, ValidationResult> cachedValidationResults;
        /// <summary>
        /// Original value of each property whose tracked value has moved away from it; an entry
        /// exists only while the property is Transient, so the count drives IsDirty.
        /// </summary>
        private readonly Dictionary<string, object> stateCachedValues;
        /// <summary>
        /// Per-property tracking state; a property is removed from here when it is assigned without
        /// tracking.
        /// </summary>
        private readonly Dictionary<string, PropertyState> propertyTrackingState;
        /// <summary>
        /// Exposed through CachedPropertyValues and built from stateCachedValues in the
        /// constructor.
        /// </summary>
        private readonly FallbackReadOnlyDictionary<string, object> cachedPropertyValues;
        private readonly ObservableDictionary<string, object> attachedProperties;

        /// <summary>
        /// Shared by every instance that has no dispatcher of its own.
        /// </summary>
        private static IDispatcher globalDispatcher = null;
        private IDispatcher dispatcher = null;

        /// <summary>
        /// May return null when neither dispatcher is set; TryInvokeActiveDispatcher then runs the
        /// work on the calling thread.
        /// </summary>
        protected IDispatcher ActiveDispatcher
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                //
                //  First, attempt to use the dispatcher specifically assigned for this 
                //  instance of ObservableObject.
                //
                var activeDispatcher = this.Dispatcher;

                //
                //  If an instance-level Dispatcher is not set then use the global level dispatcher
                //
                if (activeDispatcher == null)
                {
                    activeDispatcher = ObservableObject.GlobalDispatcher;
                }

                return activeDispatcher;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Never written in this class; derived classes set it, and IDataErrorInfo reads it as the
        /// object-level error.
        /// </summary>
        public string Error
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            protected set;
        }

        /// <summary>
        /// True while at least one tracked property holds a value that differs from its cached
        /// original.
        /// </summary>
        public bool IsDirty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0 < this.stateCachedValues.Count;
            }
        }

        /// <summary>
        /// True while the latest validation of any property was not valid; the indexer supplies
        /// each property's message.
        /// </summary>
        public bool HasError
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0 < this.cachedValidationResults.Count;
            }
        }

        public static IDispatcher GlobalDispatcher
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return globalDispatcher;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                ObservableObject.globalDispatcher = value;
            }
        }

        public IDispatcher Dispatcher
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return dispatcher;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.dispatcher = value;
            }
        }

        #endregion

        #region Indexers

        /// <summary>
        /// IDataErrorInfo lookup used by bindings: the cached failing result's DisplayErrorMessage,
        /// or an empty string when the property has no cached failure, including names never
        /// validated.
        /// </summary>
        public string this[string columnName]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                string result = string.Empty;

                if(this.cachedValidationResults.TryGetValue(columnName, out ValidationResult validationResult))
                {
                    result = validationResult.DisplayErrorMessage;
                }

                return result;
            }
        }

        public IReadOnlyDictionary<string, object> AttachedProperties
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.attachedProperties;
            }
        }

        /// <summary>
        /// Lets bindings read the original values of dirty properties; SetPropertyValue raises a
        /// change for this name after each notified assignment.
        /// </summary>
        public FallbackReadOnlyDictionary<string, object> CachedPropertyValues
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.cachedPropertyValues;
            }
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void TryInvokeActiveDispatcher(Action action)
        {
            if (action != null)
            {
                var dispatcher = this.ActiveDispatcher;

                if (dispatcher != null)
                {
                    this.ActiveDispatcher.Invoke(action);
                }
                else
                {
                    action.Invoke();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                var eventArgsPropertyModel = new PropertyChangedEventArgs(propertyName);

                this.OnNotifyingPropertyChanged(eventArgsPropertyModel);

                this.TryInvokeActiveDispatcher(() =>
                {
                    this.PropertyChanged(this, eventArgsPropertyModel);
                });

                this.OnPropertyChangeNotified(eventArgsPropertyModel);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnResetProperty(string propertyName, object cleanStateValue)
        {
            this.stateCachedValues.Remove(propertyName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MarkClean()
        {
            this.stateCachedValues.Clear();

            //
            //  Iterate over the collection of property states and reset them
            //  all to synchronized.
            //
            var propertyNames = this.propertyTrackingState.Keys.ToArray();
            // Keys are copied to an array first so the loop does not enumerate the dictionary it
            // writes to.
            foreach(var propertyName in propertyNames)
            {
                this.propertyTrackingState[propertyName] = PropertyState.Synchronized;
            }

            //
            //  Because the cache is being reset to "clean", the dirty and error
            //  state notifications are raised.
            //
            this.NotifyPropertyChanged(nameof(this.IsDirty));
            this.NotifyPropertyChanged(nameof(this.HasError));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RollbackDirtyValues()
        {
            // Copied to a list because OnResetProperty removes entries from this same dictionary
            // during the loop.
            var dirtyStateEntries = this.stateCachedValues.ToList();

            foreach(var kvp in dirtyStateEntries)
            {
                this.OnResetProperty(kvp.Key, kvp.Value);
            }

            // IsDirty is raised here because the reset may change it.
            this.NotifyPropertyChanged(nameof(this.IsDirty));
            this.NotifyPropertyChanged(nameof(this.HasError));
        }

        /// <summary>
        /// Shortcut that always notifies and does not track dirty state, taking the property name
        /// explicitly.
        /// </summary>
        protected ValidationResult SetPropertyValue<T>(ref T target, T value, string propertyName) => this.SetPropertyValue(ref target, value, true, propertyName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ValidationResult SetPropertyValue<T>(ref T target, T value, bool notifyOnPropertyChange = true, [CallerMemberName] string propertyName = null, bool trackDirtyState = false)
        {
            ValidationResult validationResult = null;

            if (!string.IsNullOrEmpty(propertyName))
            {
                //
                //  Validate the property
                //
                validationResult = this.OnValidateProperty(propertyName, target, value);
                // The hook runs before the result is cached, and it sees valid results too.
                this.OnPropertyValidated(propertyName, validationResult);

                //
                //  Determine if the validation was valid or if an error was observed
                //
                if (validationResult == null || validationResult.IsValid)
                {
                    //
                    //  Remove any previous entry that may have existed because the defect
                    //  is now resolved
                    //
                    this.cachedValidationResults.Remove(propertyName);
                }
                else
                {
                    //
                    //  Cache the validation result
                    //
                    if (this.cachedValidationResults.ContainsKey(propertyName))
                    {
                        this.cachedValidationResults[propertyName] = validationResult;
                    }
                    else
                    {
                        this.cachedValidationResults.Add(propertyName, validationResult);
                    }
                }

                //
                //  If requested, track the dirty change state of the property
                //
                if (trackDirtyState)
                {
                    //
                    //  Determine if the property is still in a transient state which means it is not
                    //  in-sync with the original value; otherwise, remove the dictionary entries
                    //  because they no longer apply.
                    //
                    if (this.stateCachedValues.TryGetValue(propertyName, out object cachedState))
                    {
                        //
                        //  Double-check to see if the current value matches the cached state; if it
                        //  does, reset the cached property value
                        //
                        if ((cachedState == null && value == null) || 
                            (cachedState != null && cachedState.Equals(value)))
                        {
                            this.stateCachedValues.Remove(propertyName);
                            this.propertyTrackingState[propertyName] = PropertyState.Synchronized;
                        }
                    }
                    else
                    {
                        //
                        //  Only attempt to set the dirty value if the current "dirty" value
                        //  is different; an untracked property starts out synchronized
                        //
                        if ((value != null && target != null && !value.Equals(target)) ||
                            ((value != null && !value.Equals(target)) || (target != null && !target.Equals(value))))
                        {
                            // The compound test above is true whenever the two values differ,
                            // including when one is null and the other is not, and false when both
                            // are null or Equals holds.
                            var currentPropertyState = this.GetPropertyState(propertyName);

                            // Only properties already tracked become Transient. Example: Name is
                            // first set from null to "a" with tracking, and its state reads
                            // Unknown, so it is recorded Synchronized with nothing cached. A
                            // change from "a" to "b" caches "a" and marks it Transient. A change
                            // from "b" back to "a" matches the cache, removes it and returns to
                            // Synchronized.
                            if (!currentPropertyState.Equals(PropertyState.Unknown))
                            {
                                // No entry exists here because TryGetValue failed above, so Add
                                // cannot hit a duplicate; the cached value is the field's value
                                // before assignment.
                                this.stateCachedValues.Add(propertyName, target);
                                this.propertyTrackingState[propertyName] = PropertyState.Transient;
                            }
                            else
                            {
                                // The key is absent since the state read Unknown, so Add does not
                                // collide.
                                this.propertyTrackingState.Add(propertyName, PropertyState.Synchronized);
                            }
                        }
                    }
                }
                else
                {
                    //
                    //  Can't be clean if changes are not being tracked.
                    //
                    this.propertyTrackingState.Remove(propertyName);
                }

                //
                //  Perform the assignment
                //
                target = value;

                //
                //  Fire the property change notification for the property being
                //  changed and to also indicate that the error state may be
                //  different because of the validation rule.
                //
                if (notifyOnPropertyChange)
                {
                    // Four notifications follow every named assignment, even when the value is
                    // unchanged: the property itself, then IsDirty, HasError and
                    // CachedPropertyValues, since any of them may have shifted.
                    this.NotifyPropertyChanged(propertyName);
                    this.NotifyPropertyChanged(nameof(this.IsDirty));
                    this.NotifyPropertyChanged(nameof(this.HasError));
                    this.NotifyPropertyChanged(nameof(this.CachedPropertyValues));
                }
            }

            return validationResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertyState GetPropertyState(string propertyName)
        {
            PropertyState result = PropertyState.Unknown;

            if (!string.IsNullOrEmpty(propertyName))
            {
                this.propertyTrackingState.TryGetValue(propertyName, out result);
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<string> GetPropertiesOfState(PropertyState propertyState)
        {
            List<string> propertyNames = new List<string>();

            foreach(var entry in this.propertyTrackingState)
            {
                if(propertyState.Equals(entry.Value))
                {
                    propertyNames.Add(entry.Key);
                }
            }

            return propertyNames;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnNotifyingPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPropertyValidated(string propertyName, ValidationResult validationResult)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual ValidationResult OnValidateProperty(string propertyName, object currentValue, object proposedValue)
        {
            return new ValidationResult(null, 0, null, null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPropertyChangeNotified(PropertyChangedEventArgs eventArgs)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnServiceLocatorServiceChanged(object sender, ServiceChangedEventArgs eventArgs)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AttachProperty<T>(string propertyName, T value)
        {
            bool result = false;

            if(!this.attachedProperties.ContainsKey(propertyName))
            {
                this.attachedProperties.Add(propertyName, value);
                result = true;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetAttachedPropertyValue<T>(string propertyName, out T value)
        {
            bool result = false;
            value = default(T);

            object attachedValue = null;
            if(this.attachedProperties.TryGetValue(propertyName, out attachedValue))
            {
                if(attachedValue != null && typeof(T).IsAssignableFrom(attachedValue.GetType()))
                {
                    value = (T)attachedValue;
                    result = true;
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TrySetAttachedPropertyValue<T>(string propertyName, T value, bool addIfNotExist = false)
        {
            bool result = false;

            if(this.attachedProperties.ContainsKey(propertyName))
            {
                this.attachedProperties[propertyName] = value;
                result = true;
            }
            else if(addIfNotExist)
            {
                this.attachedProperties.Add(propertyName, value);
                result = true;
            }

            return result;
        }

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObservableObject()
        {
            //
            //  Initialize cached value collections
            //
            this.cachedValidationResults = new Dictionary<string, ValidationResult>();
            this.stateCachedValues = new Dictionary<string, object>();
            this.propertyTrackingState = new Dictionary<string, PropertyState>();

            //
            //  Initialize the attached properties collection
            //
            this.attachedProperties = new ObservableDictionary<string, object>();

            //
            //  Define the read-only view over the cached values
            //
            this.cachedPropertyValues = new FallbackReadOnlyDictionary<string, object>(this.stateCachedValues);

            //
            //  Attach to the service locator through a weak reference, so the static locator
            //  does not keep this instance alive; the handler detaches once it is collected
            //
            var serviceLocator = ApplicationContext.ServiceLocator;
            var weakThis = new WeakReference<ObservableObject>(this);
            EventHandler<ServiceChangedEventArgs> handler = null;
            // The handler refers to itself through this variable so it can unsubscribe, and it
            // captures weakThis and serviceLocator rather than this.
            handler = (sender, eventArgs) =>
            {
                if (weakThis.TryGetTarget(out ObservableObject target))
                {
                    target.OnServiceLocatorServiceChanged(sender, eventArgs);
                }
                else
                {
                    serviceLocator.ServiceChanged -= handler;
                }
            };
            serviceLocator.ServiceChanged += handler;
        }

        #endregion
    }
}
