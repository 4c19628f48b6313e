using Applications.Core.DataModel;
using CommServices;
using CommServices.Helper;
using CommServices.Services;
using Common.DataModel;
using Common.Services;
using BraviMex.DataModel;
using BraviMex.Models;
using MetadataServices.DataModel;
using MetadataServices.Models;

namespace BraviMex.Helper
{
    /// <summary>
    /// Declares no members.
    /// </summary>
    public class BootStrapHelper
    {
    }
}
