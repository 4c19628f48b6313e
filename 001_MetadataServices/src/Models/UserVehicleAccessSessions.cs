/*
 * Keeps one user's vehicle access sessions keyed by SystemId, exposing them through a read-only
 * view over a private dictionary that only AddOrUpdate writes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MetadataServices.Models
{
    public class UserVehicleAccessSessions
    {
        public string UserName { get; set; }
        private Dictionary<string, UserVehicleAccessSession> _sessions;
        public ReadOnlyDictionary<string, UserVehicleAccessSession> VehicleAccessSession;

        public UserVehicleAccessSessions()
        {
            _sessions            = new Dictionary<string, UserVehicleAccessSession>();
            VehicleAccessSession = new ReadOnlyDictionary<string, UserVehicleAccessSession>(_sessions);
        }

		/// <summary>
		/// Null input returns false and changes nothing; otherwise the session is added, or
		/// replaces the one stored under the same SystemId, and true is returned. A null SystemId
		/// throws from the lookup.
		/// </summary>
		public bool AddOrUpdate(UserVehicleAccessSession userVehicleAccessSession)
		{
			bool result = false;

			if (userVehicleAccessSession != null)
			{
				UserVehicleAccessSession session;

				// The lookup goes through the read-only view, which reads the same _sessions
				// dictionary that the writes below change.
				if (!VehicleAccessSession.TryGetValue(userVehicleAccessSession.SystemId, out session))
				{
					_sessions.Add(userVehicleAccessSession.SystemId, userVehicleAccessSession);
					result = true;
				}
				else
				{
					_sessions[session.SystemId] = userVehicleAccessSession;
					result                      = true;
				}
			}

			return result;
		}
	}



}
