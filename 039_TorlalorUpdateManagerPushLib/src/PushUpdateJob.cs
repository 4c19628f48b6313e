using System;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.PushLib
{
    /// <summary>
    /// One push update being downloaded in the background, with the outcome of its download.
    /// </summary>
    [Serializable]
    public class PushUpdateJob
    {
        public PushUpdateJob(Update update)
        {
            Update = update;
            DownloadResult = DownloadResult.NotStarted;
        }

        public Update Update { get; private set; }

        public DownloadResult DownloadResult { get; set; }
    }
}
