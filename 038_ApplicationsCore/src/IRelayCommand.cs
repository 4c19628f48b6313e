using System;

namespace Applications.Core
{
    /// <summary>
    /// Non-typed base interface for a typed <see cref="IRelayCommand{T}"/>
    /// </summary>
    public interface IRelayCommand
    {
        /// <summary>
        /// Typed command parameter type
        /// </summary>
        Type ParameterType { get; }
    }
}
