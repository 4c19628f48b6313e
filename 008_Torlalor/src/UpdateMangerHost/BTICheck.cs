using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;

namespace Torlalor.UpdateManager.UMBTI
{
    /// <summary>
    /// Integrity check of the update manager host: the file beside the host must be the same as
    /// the one installed under the program files folder.
    /// </summary>
    internal class BTICheck
    {
        /// <summary>
        /// Throws a SecurityException when either file is missing or their contents differ.
        /// </summary>
        public void CheckIntergity(string file, string assemblyFullPath)
        {
            if (!File.Exists(file) || !File.Exists(assemblyFullPath) || !Hash(file).SequenceEqual(Hash(assemblyFullPath)))
            {
                throw new SecurityException("Integrity check failed: " + file);
            }
        }

        private static byte[] Hash(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                return sha.ComputeHash(stream);
            }
        }
    }
}
