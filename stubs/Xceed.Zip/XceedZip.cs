// Stand-in for the commercial Xceed Zip library, which is not here: the members the update model calls, reading archives through the DotNetZip package. No licence key is made here, so its licence check refuses every key.
using System;
using System.Linq;
using Ionic.Zip;
using Xceed.FileSystem;

namespace Xceed.FileSystem
{
    public abstract class AbstractFile
    {
        protected AbstractFile(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
    }

    public abstract class AbstractFolder
    {
        protected AbstractFolder(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
    }

    public class DiskFile : AbstractFile
    {
        public DiskFile(string fullName)
            : base(fullName)
        {
        }
    }

    internal sealed class ZippedFile : AbstractFile
    {
        public ZippedFile(string fullName) : base(fullName) { }
    }

    internal sealed class ZippedFolder : AbstractFolder
    {
        public ZippedFolder(string fullName) : base(fullName) { }
    }
}

namespace Xceed.Zip
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }

        // Only the maker can tell a valid key, so the stand-in accepts none.
        internal static bool IsLicensed => false;
    }

    public class LicenseException : Exception
    {
        public LicenseException() : base("The Xceed Zip licence key is not valid.") { }
    }

    public class ZipArchive : AbstractFolder
    {
        private readonly string zipPath;

        public ZipArchive(AbstractFile zipFile)
            : base(zipFile.FullName)
        {
            if (!Licenser.IsLicensed)
            {
                throw new LicenseException();
            }
            zipPath = zipFile.FullName;
        }

        public AbstractFolder[] GetFolders(bool recursive)
        {
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                return zip.Entries.Where(e => e.IsDirectory && (recursive || e.FileName.TrimEnd('/').IndexOf('/') < 0))
                    .Select(e => (AbstractFolder)new ZippedFolder(e.FileName)).ToArray();
            }
        }

        public AbstractFile[] GetFiles(bool recursive)
        {
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                return zip.Entries.Where(e => !e.IsDirectory && (recursive || e.FileName.IndexOf('/') < 0))
                    .Select(e => (AbstractFile)new ZippedFile(e.FileName)).ToArray();
            }
        }
    }
}
