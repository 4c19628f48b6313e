/*
 * Carries the path of a package that was not found; the message text stays the default.
 */
using System;

namespace SelviTia.Interfaces
{
    public class PackageNotFoundException : Exception
    {
        public readonly string PackageFullPath;

        public PackageNotFoundException(string packageFullPath)
        {
            PackageFullPath = packageFullPath;
        }
    }
}
