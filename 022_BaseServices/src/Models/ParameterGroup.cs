/*
 * Keeps an observable, ordered list of parameters alongside a dictionary keyed by ID, so lookups
 * by ID avoid scanning the list. Add is the path that keeps both in step: it drops parameters
 * without an ID and merges a repeated ID into the instance already stored. The overridden
 * RemoveItem and ClearItems keep the dictionary in step on removal.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BaseServices.Models
{
    public class ParameterGroup: ObservableCollection<IParameter>, IParameterGroup, IReadOnlyParameterGroup
    {
        /// <summary>
        /// Mirrors the list by ID; only items accepted by Add are entered, one per ID.
        /// </summary>
        private readonly Dictionary<string, IParameter> parameters;

        public IParameter this[string id] => Find(id);

        public ParameterGroup()
        {
            parameters = new Dictionary<string, IParameter>();
        }

        /// <summary>
        /// Scans the list and compares each ID, unlike Find, which uses the dictionary; returns
        /// null if nothing matches.
        /// </summary>
        public IParameter Get(string id)
        {
            foreach (var parameter in this)
            {
                if (parameter.ID == id) return parameter;
            }
            return null;
        }

        public void AddRange(IParameterGroup parameterGroup)
        {
            foreach (var parameter in parameterGroup) Add(parameter);
        }

        public void AddOrUpdate(IParameter parameter)
        {
            Add(parameter);
        }

        /// <summary>
        /// A second parameter with ID "A" is passed to UpdateSelfFrom on the first one and is not
        /// stored itself, so Count stays the same and this method raises no add notification.
        /// </summary>
        public new void Add(IParameter parameter)
        {
            // Parameters with a null or empty ID are dropped without any error.
            if (!string.IsNullOrEmpty(parameter.ID))
            {
                if (parameters.TryGetValue(parameter.ID, out var existing))
                {
                    existing.UpdateSelfFrom(parameter);
                    return;
                }
                parameters.Add(parameter.ID, parameter);
                base.Add(parameter);
            }
        }

        protected override void RemoveItem(int index)
        {
            // An out-of-range index is ignored rather than throwing.
            if (-1 < index && index < Count)
            {
                var parameter = this[index];
                if (parameter != null) parameters.Remove(parameter.ID);
                base.RemoveItem(index);
            }
        }

        protected override void ClearItems()
        {
            parameters.Clear();
            base.ClearItems();
        }

        public bool Contains(string id)
        {
            return parameters.ContainsKey(id);
        }

        public IParameter Find(string id)
        {
            TryGetParameter(id, out var parameter);
            return parameter;
        }

        public bool TryGetParameter(string id, out IParameter parameter)
        {
            parameter = null;
            // A null or empty id returns false with parameter left null, and the dictionary is not
            // consulted.
            return !string.IsNullOrEmpty(id) && parameters.TryGetValue(id, out parameter);
        }
    }
}
