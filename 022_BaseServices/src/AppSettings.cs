/*
 * Holds the four app-wide settings (language, unit group, release environment and app
 * configuration) as plain mutable properties with no checks of their own. AppSettingsHandler fills
 * one instance and passes it to its change listeners.
 */
using BaseServices.Models;
using Common;
using System.Runtime.CompilerServices;

namespace BaseServices
{
    public class AppSettings
    {
        private LanguageCode languageCode;
        private UnitGroup unitGroup;
        private ReleaseEnvironment releaseEnvironment;
        /// <summary>
        /// Starts null. The handler's constructor assigns one, but a setter call can put null back,
        /// so readers should expect null.
        /// </summary>
        private AppConfiguration appConfiguration;
        public LanguageCode LanguageCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return languageCode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { languageCode = value; }
        }

        public UnitGroup UnitGroup
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return unitGroup; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { unitGroup = value; }
        }

        public ReleaseEnvironment ReleaseEnvironment
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return releaseEnvironment; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { releaseEnvironment = value; }
        }

        public AppConfiguration AppConfiguration
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return appConfiguration; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { appConfiguration = value; }
        }

        /// <summary>
        /// Leaves every enum field at its default value and AppConfiguration null. The handler sets
        /// real values through an object initializer right after construction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AppSettings()
        {
        }
    }
}
