/*
 * Reports a package file that could not be unpacked and keeps its path; one constructor also wraps
 * the underlying exception.
 */
using System;

namespace SelviTia.Interfaces
{
    public class InvalidPackageException : Exception
    {
        public readonly string PackageFullPath;
        public readonly string _Message = "The library failed to unpack the package file provided.";
        public readonly string _Reason = string.Empty;

        /// <summary>
        /// Exception thrown when a package file is invalid
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="innerException"></param>
        public InvalidPackageException(string fullPath, Exception innerException)
        :base("Invalid package file: (" + fullPath + "): " +  innerException.Message, innerException)
        {
            // innerException must not be null, since its Message is read to build the text, e.g.
            // "Invalid package file: (a.pkg): " plus the inner message.
            PackageFullPath = fullPath;
        }
        /// <summary>
        /// Without an inner exception, the message ends after the colon and space with no reason
        /// text.
        /// </summary>
        public InvalidPackageException(string fullPath)
            : base("Invalid package file: (" + fullPath + "): ")
        {
            PackageFullPath = fullPath;
        }


    }
}
