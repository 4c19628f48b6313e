/*
 * Command over a reference-type parameter; in makes T contravariant, so a base-typed command can
 * stand in.
 */
namespace Applications.Core
{
    /// <summary>
    /// <see cref="DelegateCommand{T}"/> interface
    /// </summary>
    public interface IRelayCommand<in T> : IRelayCommand
        where T : class
    {
        bool CanExecute(T parameter);

        void Execute(T parameter);
    }
}
