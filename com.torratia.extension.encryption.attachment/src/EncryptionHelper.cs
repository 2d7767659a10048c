using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace com.torratia.extension.encryption.attachment
{
    public class EncryptionHelper
    {
        public static int BufferSize = 2048;
        public static bool _abortProcessing = false;

        public static event EncryptDecryptProgressEventHandler EncryptDecryptProgressEvent;
        public delegate void EncryptDecryptProgressEventHandler(EncryptionModeType encryptionMode, int percentDone);
        public enum EncryptionModeType
        {
            Encrypt,
            Decrypt
        }

        public static void AbortProcessing()
        {
            _abortProcessing = true;
        }

        /// <summary>
        /// Decrypt the given file, writing the decrypted content to the output file.
        /// </summary>
        /// <param name="inputFile">The pathname of the encrypted file to use.</param>
        /// <param name="outputFile">The pathname of the output file to create.</param>
        /// <param name="encryptionKey">The encryption key to use.</param>
        /// <param name="errorMessage">A string that, after the function is called on exit, will contain
        /// an error message if the method returns false.</param>
        /// <returns>True on success, false on failure.</returns>
        public static bool DecryptFile(string inputFile, string outputFile, string encryptionKey, out string errorMessage)
        {
            errorMessage = "";
            _abortProcessing = false;
            FileStream fs = null;
            CryptoStream cs = null;
            FileStream os = null;

            try
            {
                // Use a hashed code of the key
                MD5CryptoServiceProvider m = new MD5CryptoServiceProvider();
                byte[] key = m.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
                m.Clear();

                fs = new FileStream(inputFile, FileMode.Open);
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = key;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                cs = new CryptoStream(fs, tdes.CreateDecryptor(), CryptoStreamMode.Read);

                os = new FileStream(outputFile, FileMode.Create);

                int length;
                int pos = 0;
                byte[] buffer = new byte[BufferSize];
                while ((length = cs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    os.Write(buffer, 0, length);

                    float percentage = (float)os.Length / (float)fs.Length;
                    int percentDone = (int)(percentage * 100);
                    if (_abortProcessing)
                    {
                        errorMessage = "Aborted";
                        return false;
                    }

                    if ((percentDone % 2) == 0 && pos != percentDone && EncryptDecryptProgressEvent != null)
                    {
                        pos = percentDone;
                        EncryptDecryptProgressEvent(EncryptionModeType.Decrypt, percentDone);
                    }
                }

                if (EncryptDecryptProgressEvent != null)
                    EncryptDecryptProgressEvent(EncryptionModeType.Decrypt, 100);

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
            finally
            {
                // Do not forget to release the resource!
                try
                {
                    os.Close();
                }
                catch { }
                try
                {
                    cs.Close();
                }
                catch { }
                try
                {
                    fs.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Encrypt the given file. Copies the file to the output file, encrypting as it goes.
        /// </summary>
        /// <param name="inputFile">The path of the input (clean) file.</param>
        /// <param name="outputFile">The path of the output (encrypted) file to create.</param>
        /// <param name="encryptionKey">The encryption key to use.</param>
        /// <param name="errorMessage">A string that, after the function is called on exit, will contain
        /// an error message if the method returns false.</param>
        /// <returns>True on success, false on error.</returns>
        public static bool EncryptFile(string inputFile, string outputFile, string encryptionKey, out string errorMessage)
        {
            errorMessage = "";
            _abortProcessing = false;
            FileStream fs = null;
            CryptoStream cs = null;
            FileStream os = null;

            try
            {
                // Use a hashed code of the key
                MD5CryptoServiceProvider m = new MD5CryptoServiceProvider();
                byte[] key = m.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
                m.Clear();

                os = new FileStream(outputFile, FileMode.Create);
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = key;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                cs = new CryptoStream(os, tdes.CreateEncryptor(), CryptoStreamMode.Write);

                fs = new FileStream(inputFile, FileMode.Open);

                int length;
                int pos = 0;
                byte[] buffer = new byte[BufferSize];
                while ((length = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    cs.Write(buffer, 0, length);

                    float percentage = (float)os.Length / (float)fs.Length;
                    int percentDone = (int)(percentage * 100);
                    if (_abortProcessing)
                    {
                        errorMessage = "Aborted";
                        return false;
                    }

                    if ((percentDone % 2) == 0 && pos != percentDone && EncryptDecryptProgressEvent != null)
                    {
                        pos = percentDone;
                        EncryptDecryptProgressEvent(EncryptionModeType.Encrypt, percentDone);
                    }
                }

                if (EncryptDecryptProgressEvent != null)
                    EncryptDecryptProgressEvent(EncryptionModeType.Encrypt, 100);

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
            finally
            {
                // Do not forget to release the resource!
                if (fs != null)
                    fs.Close();
                if (cs != null)
                    cs.Close();
                if (os != null)
                    os.Close();
            }
        }

        /// <summary>
        /// Encrypt a Byte Array
        /// </summary>
        /// <param name="toEncryptArray">Bytes to encrypt</param>
        /// <param name="key">Encryption Key</param>
        /// <param name="useHashing">Should a hash algorithm be used</param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] toEncryptArray, string key, bool useHashing)
        {
            byte[] keyArray;

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);


            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();

            return resultArray;
        }

        /// <summary>
        /// Decrypt a Byte array
        /// </summary>
        /// <param name="toDecryptArray">Bytes to decrypt</param>
        /// <param name="key">Encryption key</param>
        /// <param name="useHashing">Should the hashing algorithm be used</param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] toDecryptArray, string key, bool useHashing)
        {
            byte[] keyArray;
            if (useHashing)
            {                
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            tdes.Clear();            

            return resultArray;
        }

        /// <summary>
        /// Encrypt a String
        /// </summary>
        /// <param name="toEncryptString">String to encrypt</param>
        /// <param name="key">Encryption key</param>
        /// <param name="useHashing">Should the hasing algorithm be used</param>
        /// <returns></returns>
        public static string Encrypt(string toEncryptString, string key, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncryptString);

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);
            

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Derypt a string
        /// </summary>
        /// <param name="toDecryptString">String to be decrypted</param>
        /// <param name="key">encryption key</param>
        /// <param name="useHashing">Should the hashing algorithm be used</param>
        /// <returns></returns>
        public static string Decrypt(string toDecryptString, string key, bool useHashing)
        {
            byte[] keyArray;
            byte[] toDecryptArray = Convert.FromBase64String(toDecryptString);            

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));                
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);


            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            tdes.Clear();

            return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }
}
