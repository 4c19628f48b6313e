/*
 * Keeps one process-wide service locator, built when the class is first used, and registers a
 * console dialog service in it before any caller can resolve one.
 */
using System;

namespace Applications.Core
{
    public static class ApplicationContext
    {
        #region Properties

        public static IServiceLocator ServiceLocator
        {
            get;
            private set;
        } = new Lazy<ServiceLocator>(() => new ServiceLocator()).Value;

        #endregion

        #region Constructors

        static ApplicationContext()
        {
            ServiceLocator.Register<IDialogService>(new ConsoleDialogService());
        }
        #endregion
    }
}
