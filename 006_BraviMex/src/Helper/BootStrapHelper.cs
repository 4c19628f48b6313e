/*
 * Declares an empty public class that holds no state and has no behavior.
 */
using Applications.Core.DataModel;
using CommServices;
using CommServices.Helper;
using CommServices.Services;
using BraviMex.Models;
using MetadataServices.Models;

namespace BraviMex.Helper
{
    public class BootStrapHelper
    {
    }
}
