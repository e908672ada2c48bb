using System.Security.Cryptography;

namespace ObsaVex.Utilities
{
    public static class HashUtility
    {
        /// <summary>
        /// Hashing a password with a new random salt
        /// </summary>
        public static void CreatePasswordHash(string password, out byte[] passwordHash, out byte[] passwordSalt)
        {
            // A new 16-byte salt on every call, so the same password hashes differently each time
            // and the salt must be stored with the hash.
            passwordSalt = RandomNumberGenerator.GetBytes(16);
            passwordHash = Hash(password, passwordSalt);
        }

        /// <summary>
        /// Checking a password against a stored hash and salt
        /// </summary>
        public static bool VerifyPasswordHash(string password, byte[] passwordHash, byte[] passwordSalt)
        {
            // FixedTimeEquals takes the same time wherever the bytes differ; a stored hash of
            // another length gives false.
            return CryptographicOperations.FixedTimeEquals(Hash(password, passwordSalt), passwordHash);
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            // The iteration count, SHA256 and the 32-byte length must stay as they are, or stored
            // hashes stop verifying.
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
        }
    }
}
