/*
 * Looks up string values by code in a password-protected SQLite file in the working directory,
 * through one shared instance. Initialize must run first: it stores the release environment and
 * builds the connection string. Its password joins a fixed prefix with hex text derived from a
 * property in the diagnostics database info. Each getter passes one code to GetInitStringPart,
 * which opens a new connection, runs a query for that code and appends the values returned to a
 * StringBuilder. The formatted getters first put an environment-specific domain into the code
 * through GetLocalDomain.
 */
using Common;
using Common.Models;
using Diagnostics.Services;
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Text;

namespace EltaNia.Services.Security
{
    /// <summary>
    /// Sealed with a private constructor, so the static Instance is the only object of this type.
    /// </summary>
    internal sealed class ApplicationSettingsDataProvider
    {
        /// <summary>
        /// Fixed first part of the database password, set once in the constructor and read only by
        /// Initialize.
        /// </summary>
        private readonly string ApplicationInitString;
        /// <summary>
        /// Empty until Initialize builds it, so every lookup depends on Initialize having run; each
        /// lookup opens its own connection from this string.
        /// </summary>
        private string connection;
        /// <summary>
        /// Set by the first Initialize call and used by the formatted getters to choose a domain.
        /// </summary>
        private ReleaseEnvironment releaseEnvironment;
        /// <summary>
        /// Makes Initialize run once: later calls, even with a different working directory or
        /// environment, are ignored.
        /// </summary>
        private bool isInitialized;
        private static readonly ApplicationSettingsDataProvider instance;

        public static ApplicationSettingsDataProvider Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return instance;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private ApplicationSettingsDataProvider()
        {
            ApplicationInitString = ProtectedStrings.Get(15998);
            connection = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Initialize(string workingDir, ReleaseEnvironment releaseEnvironment)
        {
            if (isInitialized)
                return;

            this.releaseEnvironment = releaseEnvironment;

            // The password is ApplicationInitString followed by a database-info property parsed
            // from hex to bytes and rendered again: BitConverter.ToString turns {0x1A, 0x2B} into
            // "1A-2B", then one substring is removed and the text is lowercased. Foreign keys are
            // enforced and the journal uses write-ahead logging.
            connection = new SQLiteConnectionStringBuilder()
            {
                DataSource = System.IO.Path.Combine(workingDir, ProtectedStrings.Get(16016))
                , Password = (ApplicationInitString + BitConverter
                   .ToString(Conversions.HexToBytes(DiagnosticsServiceManager.GetDatabaseInfo(ProtectedStrings.Get(16064))
                     .GetPropertyValue(ProtectedStrings.Get(16098)))).Replace(ProtectedStrings.Get(16108), "").ToLower())

                , ForeignKeys = true
                , JournalMode = SQLiteJournalModeEnum.Wal

            }.ToString();

            // Set only after the connection string is built, so if building it throws, a later
            // call tries again.
            isInitialized = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetDANATractionInverterPDDITK()
        {
            // Each getter uses a new builder because GetInitStringPart appends to it rather than
            // replacing its contents.
            StringBuilder stringBuilder = new StringBuilder();
            // The getter returns the text appended to the builder, not the method's return value;
            // when no row matches the code it returns an empty string.
            GetInitStringPart(ProtectedStrings.Get(16114), stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTerzoPowerPDDITK()
        {
            StringBuilder stringBuilder = new StringBuilder();
            GetInitStringPart(ProtectedStrings.Get(16176), stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetMunichZENVAZABmsTK()
        {
            StringBuilder stringBuilder = new StringBuilder();
            GetInitStringPart(ProtectedStrings.Get(16216), stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetMunichZENVAZABmsA1K()
        {
            StringBuilder stringBuilder = new StringBuilder();
            GetInitStringPart(ProtectedStrings.Get(16256), stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorOTISTK()
        {
            StringBuilder stringBuilder = new StringBuilder();
            GetInitStringPart(ProtectedStrings.Get(16298), stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorOTISA1K()
        {
            StringBuilder stringBuilder = new StringBuilder();
            GetInitStringPart(ProtectedStrings.Get(16332), stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorCCU1K()
        {
            StringBuilder stringBuilder = new StringBuilder();
            GetInitStringPart(ProtectedStrings.Get(16368), stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorELFA3V31()
        {
            StringBuilder stringBuilder = new StringBuilder();
            GetInitStringPart(ProtectedStrings.Get(16402), stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorBP74TK()
        {
            StringBuilder stringBuilder = new StringBuilder();
            GetInitStringPart(ProtectedStrings.Get(16446), stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorFedratedAuthTokenEndpoint()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The code is a format string with the environment's domain inserted, so the same
            // getter looks up a different row in RC, UAT and Production; an environment outside
            // those three inserts an empty string.
            string text = string.Format(ProtectedStrings.Get(16480), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorFedratedAuthScope()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16534), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorFedratedCID()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16574), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorFedratedCS()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16608), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorCOWBaseURL()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16642), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetTorlalorZenvivanBaseURL()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16678), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetEvsaNiaPlatformAuthTokenEndpoint()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16724), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetEvsaNiaPlatformCID()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16778), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetEvsaNiaPlatformCS()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16812), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetEvsaNiaPlatformBaseURL()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16846), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetEvsaNiaPlatformSASEndpoint()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16882), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetEvsaNiaPlatformOTAParamtersURL()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16914), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetZenvivanDigitalBaseURL()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = string.Format(ProtectedStrings.Get(16960), GetLocalDomain(releaseEnvironment));
            GetInitStringPart(text, stringBuilder);
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetLocalDomain(ReleaseEnvironment env)
        {
            // Stays empty for any environment outside the three cases below, which gives an empty
            // domain instead of an error.
            string str = "";
            switch (env)
            {
                case ReleaseEnvironment.RC:
                    str = ProtectedStrings.Get(17022);
                    break;
                case ReleaseEnvironment.UAT:
                    str = ProtectedStrings.Get(17032);
                    break;
                case ReleaseEnvironment.Production:
                    str = ProtectedStrings.Get(17042);
                    break;
            }
            return str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetInitStringPart(string code, StringBuilder initString)
        {
            // Holds a second column from the last row read, and stays empty when the query returns
            // no rows.
            string initialize = string.Empty;
            // A connection is opened and disposed for each lookup, so no connection is held
            // between getter calls.
            using (SQLiteConnection sqLiteConnection = new SQLiteConnection(connection))
            {
                sqLiteConnection.Open();
                // The query text comes from a format string, with the lookup code in its
                // placeholder.
                using (SQLiteCommand sqLiteCommand = new SQLiteCommand(string.Format(ProtectedStrings.Get(17052), code), sqLiteConnection))
                {
                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                    // Every matching row is read: if two rows hold "ab" and "cd" in the appended
                    // column, the builder ends up with "abcd" and the method returns the other
                    // column of the second row.
                    while (sqLiteDataReader.Read())
                    {
                        initString.Append(sqLiteDataReader.GetString(sqLiteDataReader
                          .GetOrdinal(ProtectedStrings.Get(17194))));
                        initialize = sqLiteDataReader.GetString(sqLiteDataReader
                          .GetOrdinal(ProtectedStrings.Get(17208)));
                    }
                }
                sqLiteConnection.Close();
            }
            return initialize;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ApplicationSettingsDataProvider()
        {
            // Creates the single instance when the type is first used; its lookups still need
            // Initialize before they can open the database.
            instance = new ApplicationSettingsDataProvider();
        }
    }
}
