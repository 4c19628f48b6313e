/*
 * Stored per-user data: custom live data groups scoped by system variant, and preferences and
 * vehicle access sessions keyed by user name.
 */
using MetadataServices.Models;
using System.Collections.Generic;

namespace MetadataServices.Services
{
    public interface IUserMetadataService
    {
        void AddCustomLiveDataGroup(CustomLiveDataGroup group);
        List<CustomLiveDataGroup> GetAllLiveDataGroups(string systemVariant);
        void DeleteCustomLiveDataGroup(string groupName, string systemVariant);
        /// <summary>
        /// The new name comes first and the old name second, the reverse of a from-to reading.
        /// </summary>
        void RenameCustomLiveDataGroup(string newGroupName, string oldGroupName, string systemVariant);

        bool AddOrUpdateUserPreferences(UserPreferences userPreferences);
        UserPreferences GetUserPreferences(string userName);

        bool AddOrUpdateUserVehicleAccessSession(UserVehicleAccessSession userVehicleAccessSession, string userName);
        UserVehicleAccessSessions GetUserVehicleAccessSessions(string userName);
    }
}
