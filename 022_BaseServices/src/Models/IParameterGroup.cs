using BaseServices.Services;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BaseServices.Models
{
    #region Parameter Group

    /// <summary>
    /// Group of parameters that can be read together using ReadParameters API 
    /// Can be used as a cache for any uses like loading configuration of a subsystem  
    /// </summary>
    public interface IParameterGroup : IReadOnlyParameterGroup
    {
        /// <summary>
        /// Add or Update operation if parameter already available in the group
        /// </summary>
        void AddRange(IParameterGroup parameterGroup);
 
        ///<summary>
        /// Add or Update operation if parameter already available in the group
        /// </summary>
        void Add(IParameter parameter);

        ///<summary>
        /// Add or Update operation if parameter already available in the group
        /// </summary>
        void AddOrUpdate(IParameter parameter);

        /// <summary>
        /// Returns total number of parameters in the group
        /// </summary>
        int Count { get; }
    }

    /// <summary>
    /// Public ReadOnly version of Parameter group
    /// </summary>
    public interface IReadOnlyParameterGroup : IEnumerable<IParameter>, INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// Positional access follows the group's enumeration order.
        /// </summary>
        IParameter this[int index] { get; }
        /// <summary>
        /// Lookup by parameter id; use Find or TryGetParameter when the id may be missing.
        /// </summary>
        IParameter this[string id] { get; }

        /// <summary>
        /// To check if a Parameter is present in the group
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool Contains(string id);

        /// <summary>
        /// Gets Parameter from the group/cache (if present) without issuing fresh read. It may return null if the parameter is not present
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IParameter Find(string id);

        /// <summary>
        /// Gets Parameter from the group/cache (if present) without issuing fresh read. It may return null if the parameter is not present
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        bool TryGetParameter(string id, out IParameter parameter);
    }

    #endregion

}
