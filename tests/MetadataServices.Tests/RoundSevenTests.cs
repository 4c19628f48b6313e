using System;
using System.Collections.Generic;
using System.IO;
using MetadataServices.Metadata;
using Xunit;

namespace MetadataServices.Tests
{
    public class RoundSevenTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "meta7" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        // The diagnostic-session collection stores the downloaded identifiers; its offline path reads them back.
        [Fact]
        public void DownloadedOtaParametersReplaceTheOfflineCopy()
        {
            new ApplicationMetadataService(_dir).UpdateDiagSessionOTAParameters(new List<string> { "001A:00F1", "F190" });
            Assert.Equal(new[] { "001A:00F1", "F190" }, new ApplicationMetadataService(_dir).GetDiagSessionOTAParameters());
        }
    }
}
