/*
 * Hashes passwords with PBKDF2 and decrypts password-protected Base64 text with Rijndael.
 * HashPassword packs a random salt and a derived subkey into a 49-byte Base64 string.
 * VerifyHashedPassword unpacks that string and derives the subkey again to compare the two.
 * DecryptString passes the decoded bytes through TransformStream, which gets its key and IV from
 * GetCryptoTransform; because that salt is an MD5 of the password, a given password always gives
 * the same key and IV.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Vellavia.DuplicateDetectionPlus
{
    static class Encryption
    {
        public static string HashPassword(string password)
        {
            if (password == null)
                throw new ArgumentNullException("password");

            // generate a 128-bit random salt and derive a 256-bit subkey (1,000 iterations)
            var deriveBytes = new Rfc2898DeriveBytes(password, 16, 1000);
            byte[] salt = deriveBytes.Salt;
            byte[] subkey = deriveBytes.GetBytes(32);

            // format marker byte, followed by the salt and the subkey
            byte[] outputBytes = new byte[49];
            // Byte 0 keeps its default value of 0, so the layout is 1 + 16 + 32 = 49 bytes, which
            // encodes to 68 Base64 characters.
            Buffer.BlockCopy(salt, 0, outputBytes, 1, 16);
            Buffer.BlockCopy(subkey, 0, outputBytes, 17, 32);
            return Convert.ToBase64String(outputBytes);
        }

        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            if (hashedPassword == null)
                throw new ArgumentNullException("hashedPassword");
            if (password == null)
                throw new ArgumentNullException("password");

            // Text that is not valid Base64 throws FormatException here instead of returning
            // false.
            byte[] hashedPasswordBytes = Convert.FromBase64String(hashedPassword);

            // invalid format, return false
            if (hashedPasswordBytes.Length != 49 || hashedPasswordBytes[0] != 0)
                return false;

            byte[] salt = new byte[16];
            Buffer.BlockCopy(hashedPasswordBytes, 1, salt, 0, 16);
            byte[] storedSubkey = new byte[32];
            Buffer.BlockCopy(hashedPasswordBytes, 17, storedSubkey, 0, 32);

            // The salt and iteration count must match HashPassword for the same password to give
            // the same subkey.
            var deriveBytes = new Rfc2898DeriveBytes(password, salt, 1000);
            byte[] actualSubkey = deriveBytes.GetBytes(32);
            return ByteArraysEqual(storedSubkey, actualSubkey);
        }

        /// <summary>
        /// Turning off optimisation keeps the loop as written: it visits every byte with no early
        /// exit, so the time taken does not depend on where the arrays first differ.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        private static bool ByteArraysEqual(byte[] a, byte[] b)
        {
            if (a == b)
                return true;
            if (a == null || b == null || a.Length != b.Length)
                return false;
            bool areSame = true;
            for(var i = 0; i < a.Length; i++)
                areSame &= a[i] == b[i];
            return areSame;
        }

        public static string DecryptString(string s, string password) {
            // Restores stripped Base64 padding, so a 22-character string gets two '=' to reach 24.
            if (s.Length % 4 != 0)
            {
                s += new string('=', 4 - s.Length % 4);
            }
            using (MemoryStream input = (new MemoryStream(Convert.FromBase64String(s))))
            {
                using (MemoryStream output = new MemoryStream())
                {
                    TransformStream(input, output, password, false);
                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
        }

        //
        // Encrypts or decrypts a stream based on the password provided
        //
        static void TransformStream(Stream input, Stream output, string password, bool encrypt)
        {
            // Decryption wraps input in read mode, so each read returns plaintext; encryption
            // wraps output in write mode, so each write is enciphered. In both cases the loop
            // below copies 4096-byte chunks until Read returns 0.
            using (CryptoStream cryptoStream = new CryptoStream(encrypt ? output : input, GetCryptoTransform(password, encrypt), encrypt ? CryptoStreamMode.Write : CryptoStreamMode.Read))
            {
                byte[] buffer = new byte[4096];
                Stream inputStream = encrypt ? input : cryptoStream;
                Stream outputStream = encrypt ? cryptoStream : output;
                while (true)
                {
                    int count = inputStream.Read(buffer, 0, buffer.Length);
                    if (count == 0)
                        break;
                    outputStream.Write(buffer, 0, count);
                }
                // FlushFinalBlock writes the padded last block, which would otherwise be lost.
                if (encrypt)
                    cryptoStream.FlushFinalBlock();
                cryptoStream.Close();
            }
        }

        //
        // Returns a crypto transform object with the specified password
        //
        static ICryptoTransform GetCryptoTransform(string password, bool encrypt)
        {
            // Use the password to generate pseudo-random bytes for the encryption key.
            // That way, the same password will always create the same key
            byte[] pseudoRandomBytes = MD5(Encoding.ASCII.GetBytes(password.PadRight(8)));
            // The salt is the MD5 of the password's ASCII bytes, padded with spaces to at least 8
            // characters; its 16 bytes meet the 8-byte minimum, and with no count given 1000
            // iterations are used.
            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, pseudoRandomBytes);

            // Create the encryption objects and return the crypto transform
            byte[] key = deriveBytes.GetBytes(32);
            // Key and IV come from one derived stream, so the IV is the 16 bytes that follow the
            // 32-byte key.
            byte[] iv = deriveBytes.GetBytes(16);
            Rijndael algorithm = new RijndaelManaged();
            ICryptoTransform transform = encrypt ? algorithm.CreateEncryptor(key, iv) : algorithm.CreateDecryptor(key, iv);
            return transform;
        }

        //
        // Gets the MD5 sum of the byte array provided
        //
        public static byte[] MD5(byte[] data)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }
    }
}
