/*
 * Logging feature that is switched by sample rate and network, and lists the available sample
 * rates.
 */
using System.Collections.Generic;

namespace BraviMex.Services.Feature
{
    public interface IBP74ELogGraphService : IBP74EFeatureService
    {
        bool StartStopLogging(string SampleRate, string Network);

        List<string> GetSampleRateList();

        string OpenLogFolder();
    }
}
