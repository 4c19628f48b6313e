// Stand-in for the Diagnostics.Services crypto-service library, which is not here: its seed-to-key and database secrets are not reproduced; a keyed SHA-256 stands in for them.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Diagnostics.Services
{
    public static class DiagnosticsServiceManager
    {
        /// <summary>The stand-in needs no start-up, so it is always ready.</summary>
        public static bool IsInitialized => true;

        public static DatabaseInfo GetDatabaseInfo(string databaseName) => new DatabaseInfo(databaseName);

        internal static byte[] Hash(string key, params byte[][] parts)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? "")))
                return hmac.ComputeHash(parts.Where(p => p != null).SelectMany(p => p).ToArray());
        }
    }

    public class DatabaseInfo
    {
        private readonly string name;

        internal DatabaseInfo(string name) => this.name = name;

        /// <summary>A hex value derived from the database and property names.</summary>
        public string GetPropertyValue(string propertyName) =>
            string.Concat(DiagnosticsServiceManager.Hash(name, Encoding.UTF8.GetBytes(propertyName ?? "")).Select(b => b.ToString("X2")));
    }

    public class DiagnosticsCryptoServiceWrapper
    {
        /// <summary>Appends the key for the seed to key.</summary>
        public void Encrypt(string publicKey, int operation, byte[] seed, List<byte> key) =>
            key.AddRange(DiagnosticsServiceManager.Hash(publicKey, new[] { (byte)operation }, seed));

        public void Encrypt(string publicKey, int operation, byte[] toolId, byte[] toolAppVersion, byte[] toolInstance, byte[] seed, List<byte> key) =>
            key.AddRange(DiagnosticsServiceManager.Hash(publicKey, new[] { (byte)operation }, toolId, toolAppVersion, toolInstance, seed));
    }
}
