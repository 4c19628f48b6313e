/*
 * Wraps a caller-supplied observable dictionary of monitored items, keyed by health parameter id,
 * and keeps a reference to it rather than a copy. Entries the owner adds or removes therefore show
 * up here. Callers look items up through TryGetValue or the indexer, and enumerating the
 * collection yields the dictionary's values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Applications.Core;
using Applications.Core.DataModel;
using BaseServices.Models;

namespace EltaNia.Models.Feature.ControllerHealthMonitor
{
    /// <summary>
    /// Read-only lookup of monitored items by health parameter id over a shared observable
    /// dictionary; enumerating it gives the items, as the status bar lists their messages.
    /// </summary>
    public class HealthMessageCollection : IEnumerable<HealthMonitorItem>
    {
        #region Fields

        /// <summary>
        /// Shared with the caller; this class only reads from it and never adds or removes entries.
        /// </summary>
        private readonly ObservableDictionary<string, HealthMonitorItem> items;
        private readonly Message defaultMessage;

        #endregion Fields
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HealthMessageCollection(ObservableDictionary<string, HealthMonitorItem> source, Message defaultMessage = null)
        {
            #region Initialize
            this.defaultMessage = new Message(string.Empty, MessageType.Information);
            #endregion Initialize
            items = source;
            this.defaultMessage = defaultMessage;
        }

        #endregion Constructors
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetValue(string healthParameterId, out HealthMonitorItem item)
        {
            return items.TryGetValue(healthParameterId, out item);
        }

        /// <summary>
        /// Yields only the values, in the dictionary's own order; callers that need an item's key
        /// read it from the item's Id.
        /// </summary>
        public IEnumerator<HealthMonitorItem> GetEnumerator() => items.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion Methods
        #region Indexers

        public HealthMonitorItem this[string healthParameterId]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Starts at null so that a missing id returns null instead of throwing, and so
                // does a null dictionary, because of the null-conditional call below; for example,
                // this["x"] with no "x" entry gives null.
                HealthMonitorItem itemAtIndex = null;
                items?.TryGetValue(healthParameterId, out itemAtIndex);
                return itemAtIndex;
            }
        }

        #endregion Indexers
    }
}
