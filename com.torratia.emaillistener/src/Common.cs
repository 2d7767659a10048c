/*
 * Provides the listener's shared helpers: a string encryptor and decryptor that share one AES key,
 * the paths of four cache folders, and a byte-size formatter. Encrypt and Decrypt must stay
 * paired, since Decrypt expects the IV-first layout that Encrypt writes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Shared helpers: the encryption of passwords kept in the outgoing queue's .info files, the
    /// cache folders under the TorraTia temp folder, and size texts.
    /// </summary>
    public static class Common
    {
        static readonly byte[] Salt = Encoding.ASCII.GetBytes("TorraTia.SavedEmail");

        static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // The key is the same on every call: PBKDF2 over a fixed passphrase and salt, 1000
            // iterations, 32 bytes, so AES-256. Changing any of these leaves earlier ciphertexts
            // unreadable.
            aes.Key = new Rfc2898DeriveBytes("com.torratia.emaillistener", Salt, 1000).GetBytes(32);
            return aes;
        }

        /// <summary>
        /// AES with a random IV, which leads the Base64 result.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (Aes aes = CreateAes())
            using (MemoryStream output = new MemoryStream())
            {
                // Aes.Create supplies a fresh IV, which is written unencrypted ahead of the
                // ciphertext. The CryptoStream must be disposed before ToArray so the final padded
                // block is flushed, so even null or empty text gives 16 IV bytes plus one 16-byte
                // block.
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                    crypto.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string encryptedText)
        {
            // Null or empty input gives "" without decrypting. Other text that is not Base64
            // throws FormatException, and a wrong key or damaged data throws
            // CryptographicException.
            if (string.IsNullOrEmpty(encryptedText)) { return ""; }
            byte[] data = Convert.FromBase64String(encryptedText);
            using (Aes aes = CreateAes())
            {
                // BlockSize is 128 bits, so the first 16 bytes are the IV and the rest is
                // decrypted.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        public static string DownloadCacheDirectory
        {
            get { return ZipHelper.GetTempPath("DownloadCache"); }
        }

        public static string UploadFTPCacheDirectory
        {
            get { return ZipHelper.GetTempPath("UploadFTPCache"); }
        }

        public static string UploadGoogleCacheDirectory
        {
            get { return ZipHelper.GetTempPath("UploadGoogleCache"); }
        }

        public static string EmailCacheDirectory
        {
            get { return ZipHelper.GetTempPath("EmailCache"); }
        }

        /// <summary>
        /// A byte count as text: "512 bytes", "1.5 KB", "2.25 MB", "1 GB".
        /// </summary>
        public static string FormatSize(long bytes)
        {
            string[] units = { "KB", "MB", "GB", "TB" };
            if (bytes < 1024) { return bytes + " bytes"; }
            double size = bytes;
            int unit = -1;
            // Example: 1536 bytes divides once to 1.5 with unit KB, giving "1.5 KB". The loop
            // stops at TB, so larger sizes show as many TB.
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            // The invariant culture keeps the decimal point a dot.
            return Math.Round(size, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + units[unit];
        }
    }
}
