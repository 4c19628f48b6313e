/*
 * Exposes a ParameterGroup as a read-only observable view. Lookups by ID go to the wrapped group's
 * dictionary, so changes made to that group show through this view.
 */
using System.Collections.ObjectModel;

namespace BaseServices.Models
{
    public class ReadOnlyParameterGroup: ReadOnlyObservableCollection<IParameter>, IReadOnlyParameterGroup
    {
        private readonly ParameterGroup parameters;

        public ReadOnlyParameterGroup(ParameterGroup parameters)
            : base(parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// Reads the wrapped group by position and returns null if the group reference is null.
        /// </summary>
        public new IParameter this[int index] => parameters?[index];
        public IParameter this[string id] => parameters?[id];

        public bool Contains(string id)
        {
            return parameters != null && parameters.Contains(id);
        }

        public IParameter Find(string id)
        {
            return parameters?.Find(id);
        }

        public bool TryGetParameter(string id, out IParameter parameter)
        {
            parameter = null;
            return parameters != null && parameters.TryGetParameter(id, out parameter);
        }
    }
}
