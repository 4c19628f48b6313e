/*
 * Wraps a UserDBService with trace logging, giving callers one object for two jobs: adding,
 * listing, renaming and deleting custom live data groups, and storing and reading per-user
 * preferences and vehicle access sessions. Each public method follows the same path. It looks up a
 * method name, writes a TRACE message listing its arguments when CanLogMsg allows, forwards the
 * call unchanged to the database service, writes a second TRACE message with any result, and
 * returns that result as is. The only state is the log source string and the database service,
 * both set once in a constructor and read by every method. No method checks or changes its inputs
 * or catches exceptions.
 */
using System;
using System.Collections.Generic;

using Applications.Core;

using Common;
using Common.Models;

using MetadataServices.Models;


namespace MetadataServices.Services
{
    /// <summary>
    /// Holds no data of its own, so any rule about duplicate, missing or empty names, or about null
    /// objects or variants, is whatever UserDBService enforces; this class only adds logging around
    /// each call.
    /// </summary>
    public class UserMetadataService : IUserMetadataService
    {
        /// <summary>
        /// Passed to every BuildLogMsg call as the source part of the message; both constructors
        /// set it from the same call with 11904, so the source is identical however the service was
        /// built.
        /// </summary>
        private readonly string _logSource;
        /// <summary>
        /// Every data operation is delegated to this one instance; being readonly, it cannot be
        /// replaced after construction.
        /// </summary>
        private readonly UserDBService _dbService;

        /// <summary>
        /// NoInlining keeps this and every other marked member from being inlined by the JIT, so
        /// each stays its own frame in stack traces.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UserMetadataService(string workingDir)
        {
            _logSource = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11904);
            // Builds a new UserDBService from workingDir and DBConstants.TorlalorProfileDB, so
            // each service created through this constructor owns a separate database service
            // instance.
            _dbService = new UserDBService(workingDir, DBConstants.TorlalorProfileDB);
        }

        /// <summary>
        /// Takes an existing UserDBService so several callers can share one. The argument is stored
        /// without a null check, so a null here only surfaces as a NullReferenceException on the
        /// first method call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UserMetadataService(UserDBService dbManager)
        {
            _logSource = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11904);
            _dbService = dbManager;
        }

        /// <summary>
        /// Stores a new group through AddCustomLiveDataGroupToDB and returns nothing, so success is
        /// shown only by the absence of an exception. An exception from the database service skips
        /// the second log message and reaches the caller unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddCustomLiveDataGroup(CustomLiveDataGroup group)
        {
            // Looked up once and used in both messages, so the before and after lines of one call
            // carry the same method name.
            string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11946);
            // The argument list is built only when TRACE is enabled, which avoids allocating the
            // list and its Argument objects on every call when tracing is off.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        // Each Argument records a name, the live value and a type label; the group
                        // object itself is passed, so how it appears in the log is left to
                        // BuildLogMsg.
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(2652),
                        Value = group,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(2666)
                    }
                };

                // Every method passes the value for 106 in its first message, written before the
                // database call, and the value for 126 in its second, written after it.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                     j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(106),
                                                                     _logSource,
                                                                     methodName,
                                                                     arguments,
                                                                     null,
                                                                     null),
                                             LogLevel.TRACE);
            }

            // Runs between the two messages, so a trace that has a first message but no matching
            // second one for the same methodName shows that the database call threw.
            _dbService.AddCustomLiveDataGroupToDB(group);
            // Built outside the CanLogMsg check, so BuildLogMsg runs on every call even when
            // tracing is off. It carries no arguments and no return value because the method
            // returns void.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                 j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(126),
                                                                 _logSource,
                                                                 methodName,
                                                                 null,
                                                                 null,
                                                                 null),
                                         LogLevel.TRACE);
        }

        /// <summary>
        /// Returns the groups the database service gives for systemVariant, with no filtering,
        /// copying or null handling; the caller receives the same list object that was logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<CustomLiveDataGroup> GetAllLiveDataGroups(string systemVariant)
        {
            string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11994);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                // Only systemVariant is logged here, with type label 654, the same label every
                // string parameter in this class uses.
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(2938),
                        Value = systemVariant,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(654)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                     j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(106),
                                                                     _logSource,
                                                                     methodName,
                                                                     arguments,
                                                                     null,
                                                                     null),
                                             LogLevel.TRACE);
            }

            // If the database service returns null or an empty list, that value is logged and
            // returned unchanged.
            List<CustomLiveDataGroup> groups = _dbService.GetAllLiveDataGroupsFromDB(systemVariant);
            // Unlike the void methods, the second message carries a ReturnValue, so the trace
            // shows the result next to the method name.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                 j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(126),
                                                                 _logSource,
                                                                 methodName,
                                                                 null,
                                                                 new ReturnValue()
                                                                 {
                                                                     Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3052),
                                                                     Value = groups
                                                                 },
                                                                 null),
                                         LogLevel.TRACE);
            return groups;
        }

        /// <summary>
        /// Passes both the group name and the variant to DeleteCustomLiveDataGroupFromDb, which
        /// decides how they identify the group and what happens when nothing matches.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DeleteCustomLiveDataGroup(string groupName, string systemVariant)
        {
            string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12038);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                // Two arguments are logged, in the same order as the parameters.
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3172),
                        Value = groupName,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(654)
                    },
                    new Argument()
                    {
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(2938),
                        Value = systemVariant,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(654)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                     j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(106),
                                                                     _logSource,
                                                                     methodName,
                                                                     arguments,
                                                                     null,
                                                                     null),
                                             LogLevel.TRACE);
            }

            // The method is void and reports no outcome, so callers cannot learn from it whether
            // anything was removed.
            _dbService.DeleteCustomLiveDataGroupFromDb(groupName, systemVariant);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                 j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(126),
                                                                 _logSource,
                                                                 methodName,
                                                                 null,
                                                                 null,
                                                                 null),
                                         LogLevel.TRACE);
        }

        /// <summary>
        /// Parameter order is new name first, then old name. The same order is forwarded to
        /// UserDBService.RenameCustomLiveDataGroup, so swapping them at a call site renames in the
        /// opposite direction without any error from this layer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RenameCustomLiveDataGroup(string newGroupName, string oldGroupName, string systemVariant)
        {
            string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3194);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                // Logged in parameter order (newGroupName, oldGroupName, systemVariant), so a
                // trace line reads with the new name first.
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3248),
                        Value = newGroupName,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(654)
                    },
                    new Argument()
                    {
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3276),
                        Value = oldGroupName,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(654)
                    },
                    new Argument()
                    {
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(2938),
                        Value = systemVariant,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(654)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                     j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(106),
                                                                     _logSource,
                                                                     methodName,
                                                                     arguments,
                                                                     null,
                                                                     null),
                                             LogLevel.TRACE);
            }

            // All three values are forwarded unchanged; this layer does not check that the names
            // differ or are non-empty.
            _dbService.RenameCustomLiveDataGroup(newGroupName, oldGroupName, systemVariant);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                 j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(126),
                                                                 _logSource,
                                                                 methodName,
                                                                 null,
                                                                 null,
                                                                 null),
                                         LogLevel.TRACE);
        }

        /// <summary>
        /// Returns the bool from the database service unchanged, both in the log and to the caller;
        /// this layer gives true or false no meaning of its own.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool AddOrUpdateUserPreferences(UserPreferences userPreferences)
        {
            string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11658);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3808),
                        Value = userPreferences,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3504)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                     j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(106),
                                                                     _logSource,
                                                                     methodName,
                                                                     arguments,
                                                                     null,
                                                                     null),
                                             LogLevel.TRACE);
            }

            // Kept in a local so the same value can be logged and then returned.
            bool result = _dbService.AddOrUpdateUserPreferences(userPreferences);
            // The type label uses 146, the same value passed for the bool result of
            // AddOrUpdateUserVehicleAccessSession.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                 j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(126),
                                                                 _logSource,
                                                                 methodName,
                                                                 null,
                                                                 new ReturnValue()
                                                                 {
                                                                     Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(146),
                                                                     Value = result
                                                                 },
                                                                 null),
                                         LogLevel.TRACE);
            return result;
        }

        /// <summary>
        /// Reads preferences for one userName through FetchUserPreferences; whatever comes back,
        /// including null, is logged and returned as is.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UserPreferences GetUserPreferences(string userName)
        {
            string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3408);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        // Uses the same name value, 3448, as the userName argument in
                        // GetUserVehicleAccessSessions.
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3448),
                        Value = userName,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(654)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                     j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(106),
                                                                     _logSource,
                                                                     methodName,
                                                                     arguments,
                                                                     null,
                                                                     null),
                                             LogLevel.TRACE);
            }

            // The result is logged with type label 3504, the same label used for the
            // userPreferences argument of AddOrUpdateUserPreferences.
            UserPreferences preferences = _dbService.FetchUserPreferences(userName);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                 j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(126),
                                                                 _logSource,
                                                                 methodName,
                                                                 null,
                                                                 new ReturnValue()
                                                                 {
                                                                     Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3504),
                                                                     Value = preferences
                                                                 },
                                                                 null),
                                         LogLevel.TRACE);
            return preferences;
        }

        /// <summary>
        /// Saves a session for userName through the database service and passes its bool back
        /// untouched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool AddOrUpdateUserVehicleAccessSession(UserVehicleAccessSession userVehicleAccessSession, string userName)
        {
            // As in every method, the method name is fetched before the TRACE check, so this
            // lookup runs even when tracing is off.
            string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3924);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3998),
                        Value = userVehicleAccessSession,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3998)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                     j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(106),
                                                                     _logSource,
                                                                     methodName,
                                                                     arguments,
                                                                     null,
                                                                     null),
                                             LogLevel.TRACE);
            }

            // The session and userName are forwarded in the order received; any failure in the
            // database service propagates and skips the second message.
            bool result = _dbService.AddOrUpdateUserVehicleAccessSession(userVehicleAccessSession, userName);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                 j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(126),
                                                                 _logSource,
                                                                 methodName,
                                                                 null,
                                                                 new ReturnValue()
                                                                 {
                                                                     Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(146),
                                                                     Value = result
                                                                 },
                                                                 null),
                                         LogLevel.TRACE);
            return result;
        }

        /// <summary>
        /// Fetches all stored sessions for userName as one UserVehicleAccessSessions object,
        /// through FetchUserVehicleAccessSessions.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UserVehicleAccessSessions GetUserVehicleAccessSessions(string userName)
        {
            string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3538);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(3448),
                        Value = userName,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(654)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                     j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(106),
                                                                     _logSource,
                                                                     methodName,
                                                                     arguments,
                                                                     null,
                                                                     null),
                                             LogLevel.TRACE);
            }

            // Null or empty results are not replaced here; the object from the database service is
            // logged and returned.
            UserVehicleAccessSessions sessions = _dbService.FetchUserVehicleAccessSessions(userName);
            // Logged with its own type label, 12092, which no other method in this class uses.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                                                                 j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(126),
                                                                 _logSource,
                                                                 methodName,
                                                                 null,
                                                                 new ReturnValue()
                                                                 {
                                                                     Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12092),
                                                                     Value = sessions
                                                                 },
                                                                 null),
                                         LogLevel.TRACE);
            return sessions;
        }
    }
}
