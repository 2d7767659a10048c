/*
 * Wraps the Chilkat zip component and a set of temp-file, base64 and file-copy helpers as static
 * methods. Most of them report failure through a bool, null or empty return together with an
 * errorMessage out parameter rather than by throwing. The byte-array Zip and UnZip overloads do
 * the real work, and the stream and file overloads read everything into memory and call them. The
 * useBase64 flag stores content as base64 text, which the matching unzip call decodes again. Temp
 * paths come from GetTempPath. ZipFile and UnZipFile share a static abort flag, which they clear
 * at the start and Chilkat polls, and they feed Chilkat percent-done callbacks into one static
 * progress event.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Chilkat;
using com.torratia.logginghandler;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;

namespace com.torratia.emaillibrary
{
    /// <summary>
    /// Every member is static, so the abort flag, BufferSize and the progress event are shared by
    /// all callers in the process.
    /// </summary>
    public class ZipHelper
    {
        #region Constants

        /// <summary>
        /// Exposed read-only through DefaultZipFileName; nothing else in this class reads it.
        /// </summary>
        private static string _defaultZipFileName = "zipFile.zip";
        /// <summary>
        /// Shared cancellation flag. AbortProcessing sets it, ZipFile and both UnZipFile overloads
        /// clear it at their start, and AbortCheckEventHandler hands it to Chilkat on each poll.
        /// Because it is static, one abort request affects whichever evented operation is running
        /// at that moment.
        /// </summary>
        public static bool _abortProcessing = false;
        /// <summary>
        /// Chunk size for ToBase64File and FromBase64File. As a multiple of 3, each full 3000-byte
        /// chunk encodes to exactly 4000 characters with no padding. As a multiple of 4, each
        /// 3000-character chunk read back decodes on its own into 2250 bytes. A value that is not a
        /// multiple of 12 would put padding or split groups inside the stream.
        /// </summary>
        public static int BufferSize = 3000;

        /// <summary>
        /// Windows shell function that shortens a path to a character limit by replacing middle
        /// parts with an ellipsis; CharSet.Auto binds to the Unicode entry point.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "PathCompactPathEx", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool PathCompactPathEx(StringBuilder pszOut, string szPath, int cchMax, int dwFlags);
        
        /// <summary>
        /// Tells progress subscribers whether a percentage came from writing a zip or from
        /// extracting one.
        /// </summary>
        public enum ZipModeType
        {
            Zip,
            UnZip        
        }
        /// <summary>
        /// percentDone comes from Chilkat's callbacks, plus an explicit 100 raised by this class
        /// when an operation finishes.
        /// </summary>
        public delegate void ZipUnZipProgressEventHandler(ZipModeType zipMode, int percentDone);
        /// <summary>
        /// Because the event is static, each subscriber receives progress from every evented zip
        /// and unzip call and stays referenced until it unsubscribes.
        /// </summary>
        public static event ZipUnZipProgressEventHandler ZipUnZipProgressEvent;
        
        /// <summary>
        /// Only sets the flag; cancellation takes effect when Chilkat next raises OnAbortCheck in
        /// an operation that registered AbortCheckEventHandler.
        /// </summary>
        public static void AbortProcessing()
        {
            _abortProcessing = true;
        }

        public static string DefaultZipFileName
        {
            get
            {
                return _defaultZipFileName;
            }
        }
        /// <summary>
        /// Shortens dataString to at most width characters for display, for example a long path cut
        /// down to fit a label.
        /// </summary>
        public static string CompactString(string dataString, int width)
        {
            string templateString;
            templateString = string.Copy(dataString);
            StringBuilder buf = new StringBuilder(260);    // MAX_PATH length
            // cchMax is width + 1 because the API counts the terminating null in its limit;
            // dwFlags must be 0.
            PathCompactPathEx(buf, dataString, width + 1, 0);
            templateString = buf.ToString().Trim();
            return templateString;
        }
        /// <summary>
        /// Copies length bytes from sourceFile, starting at byte offset startPos, into targetFile,
        /// which is created or truncated. It reads 2048-byte blocks and trims the block that
        /// crosses the limit. If the source ends first, the shorter copy still returns true.
        /// </summary>
        public static bool CopyFilePartFromFile(string targetFile, string sourceFile, int startPos, int length,
            out string errorMessage)
        {
            errorMessage = "";
            FileStream targetStream = null;
            FileStream sourceStream = null;
            try
            {
                targetStream = new FileStream(targetFile, FileMode.Create);
                sourceStream = new FileStream(sourceFile, FileMode.Open);
                int bytesRead;
                int totalBytesRead = 0;
                byte[] buffer = new byte[2048];
                // Seeking before the first Read makes the copy start at startPos; a startPos past
                // the end yields an empty target.
                sourceStream.Position = startPos;
                while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    totalBytesRead += bytesRead;
                    // Example: startPos 100 and length 5000 read blocks of 2048 and 2048 (total
                    // 4096). A third 2048 lifts the total to 6144, so only 2048 - 1144 = 904 of
                    // its bytes are written, 5000 in all. When the total lands exactly on length,
                    // the next block trims to 0 bytes and the loop ends.
                    if (totalBytesRead > length)
                    {
                        bytesRead = bytesRead - (totalBytesRead - length);
                        targetStream.Write(buffer, 0, bytesRead);
                        break;
                    }
                    targetStream.Write(buffer, 0, bytesRead);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                // ToString carries the exception type and stack trace, not only the message.
                errorMessage = ex.ToString();
                return false;
            }
            finally
            {
                // Each cleanup step has its own try. A stream that is still null because opening
                // failed, or a flush that fails, therefore does not keep the other stream from
                // being closed.
                try
                {
                    targetStream.Flush();
                }
                catch
                {
                }
                try
                {
                    targetStream.Close();
                }
                catch
                {
                }
                try
                {
                    sourceStream.Close();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Appends the whole text of sourceFile to targetFile, creating the target if needed. The
        /// source is read into one string, so memory use grows with file size. File.AppendText
        /// writes the text back as UTF-8, whatever encoding the source had.
        /// </summary>
        public static bool ConcatenateTextFiles(string targetFile, string sourceFile, out string errorMessage)
        {
            errorMessage = "";
            TextReader textFileReader = null;
            StreamWriter fileWriter = null;
            try
            {
                textFileReader = new StreamReader(sourceFile);
                string fileLine = textFileReader.ReadToEnd();
                fileWriter = File.AppendText(targetFile);
                fileWriter.Write(fileLine);
                return true;
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
            finally
            {
                // Same guarded cleanup as CopyFilePartFromFile: a null writer or reader does not
                // stop the other from closing.
                try
                {
                    fileWriter.Flush();
                }
                catch
                {
                }
                try
                {
                    fileWriter.Close();
                }
                catch
                {
                }
                try
                {
                    textFileReader.Close();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Appends sourceFile to the end of targetFile byte for byte, creating the target if it
        /// does not exist. No text decoding happens, unlike ConcatenateTextFiles, so binary content
        /// is kept exactly.
        /// </summary>
        public static bool ConcatenateFiles(string targetFile, string sourceFile, out string errorMessage)
        {
            errorMessage = "";
            FileStream targetStream = null;
            FileStream sourceStream = null;
            try
            {
                targetStream = new FileStream(targetFile, FileMode.OpenOrCreate);
                sourceStream = new FileStream(sourceFile, FileMode.Open);
                int bytesRead;
                byte[] buffer = new byte[2048];
                // OpenOrCreate leaves the stream at offset 0; moving to Length makes the writes
                // append instead of overwriting the target's first bytes.
                targetStream.Position = targetStream.Length;
                while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    targetStream.Write(buffer, 0, bytesRead);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
            finally
            {
                try
                {
                    targetStream.Flush();
                }
                catch
                {
                }
                try
                {
                    targetStream.Close();
                }
                catch
                {
                }
                try
                {
                    sourceStream.Close();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Writes buffer to a fresh GUID-named .dat file in the temp folder and returns its path
        /// through filePath. The path is assigned before the write, so it can be non-empty even
        /// when the method returns false.
        /// </summary>
        public static bool BufferToFile(byte[] buffer, out string filePath, out string errorMessage)
        {
            errorMessage = "";
            filePath = "";
            try
            {
                filePath = GetTempFileName(".dat");
                // CreateNew throws if the file already exists, so a name collision ends in false
                // rather than an overwrite.
                FileStream fileStream = new FileStream(filePath, FileMode.CreateNew);
                fileStream.Write(buffer, 0, buffer.Length);
                fileStream.Flush();
                fileStream.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Loads the whole file into memory; if the file cannot be read, buffer stays null and the
        /// exception text goes to errorMessage.
        /// </summary>
        public static bool FileToBuffer(string filePath, out byte[] buffer, out string errorMessage)
        {
            errorMessage = "";
            buffer = null;
            try
            {
                buffer = File.ReadAllBytes(filePath);
                return true;
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }

        }
        /// <summary>
        /// Builds a path for fileName in the temp folder without creating a file. If that name is
        /// taken, it appends _1, _2 and so on before the extension until a free name turns up. With
        /// report.pdf and report_1.pdf already present, it returns report_2.pdf.
        /// </summary>
        public static String GetTempFileNameOrSimilar(string fileName)
        {
            string tempFile = "";
            string requestedFile = fileName;
            string tempPath = GetTempPath();
            tempFile = System.IO.Path.Combine(tempPath, requestedFile);
            if (System.IO.File.Exists(tempFile) == true)
            {
                // FileInfo only splits name and extension here; Name drops any directory part of
                // fileName.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(requestedFile);
                int index = 1;
                tempFile = System.IO.Path.Combine(tempPath,System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name) + "_" + index.ToString() + fileInfo.Extension);
                while (System.IO.File.Exists(tempFile) == true)
                {
                    index = index + 1;
                    tempFile = System.IO.Path.Combine(tempPath, System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name) + "_" + index.ToString() + fileInfo.Extension);
                }
            }
            return tempFile;
        }
        /// <summary>
        /// Returns prefix plus extension inside a named subfolder of the temp folder, creating the
        /// subfolder if needed. The name has no random part, so equal arguments always give the
        /// same path.
        /// </summary>
        public static String GetTempFileName(string directory, string prefix, string extension)
        {
            string tempFileName = "";
            // Adds the leading dot when it is missing, so "zip" and ".zip" behave the same. This
            // check runs outside the try, so an empty extension makes Substring throw to the
            // caller.
            if (extension.Substring(0, 1) != ".")
            {
                extension = "." + extension;
            }
            try
            {
                // If building the path throws, for example on invalid path characters, the empty
                // string is returned.
                tempFileName = System.IO.Path.Combine(GetTempPath(directory), prefix + extension);
            }
            catch
            {
            }
            return tempFileName;
        }
        /// <summary>
        /// Same as the overload above, but directly in the temp folder with no subfolder.
        /// </summary>
        public static String GetTempFileName(string prefix, string extension)
        {
            string tempFileName = "";
            if (extension.Substring(0, 1) != ".")
            {
                extension = "." + extension;
            }
            try
            {
                tempFileName = System.IO.Path.Combine(GetTempPath(), prefix + extension);
            }
            catch
            {
            }
            return tempFileName;
        }
        public static String GetTempFileName(string extension)
        {
            string tempFileName = "";
            if (extension.Substring(0, 1) != ".")
            {
                extension = "." + extension;
            }
            try
            {
                // The "N" format gives 32 hex digits without hyphens, so each call yields a new
                // name. Nothing is created on disk; BufferToFile uses this overload for its .dat
                // files.
                tempFileName = System.IO.Path.Combine(GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            }
            catch
            {
            }
            return tempFileName;

        }
        /// <summary>
        /// Returns a subfolder of the temp folder, creating it on first use. If creation fails, the
        /// catch still returns the combined path, which then may not exist. Only a failure inside
        /// Path.Combine leaves the plain temp folder as the result.
        /// </summary>
        public static String GetTempPath(string directory)
        {
            string tempPath = GetTempPath();
            try
            {
                tempPath = Path.Combine(GetTempPath(), directory);
                if(Directory.Exists(tempPath) == false)
                {
                    Directory.CreateDirectory(tempPath);
                }
            }
            catch
            {
            }
            return tempPath;
        }
        /// <summary>
        /// Prefers a TorraTia subfolder of the system temp path. If the folder cannot be created, it
        /// returns the system temp path itself, so callers never receive an empty path.
        /// </summary>
        public static String GetTempPath()
        {
            string tempPath = Path.GetTempPath();
            try
            {
                // The system temp path is read on every call, so the folder is created again if it
                // was deleted between calls.
                if (Directory.Exists(Path.Combine(tempPath, "TorraTia")) == false)
                {
                    Directory.CreateDirectory(Path.Combine(tempPath, "TorraTia"));
                }
                return Path.Combine(tempPath, "TorraTia");
            }
            catch 
            {
            }
            return tempPath;

        }
        /// <summary>
        /// Reads a zip file, extracts the entry named fileName through UnZip(byte[], string, bool,
        /// out string) and decodes the bytes as UTF-8 text. A missing file gives "File Not Found".
        /// A failed extraction returns an empty string, with the inner error already in
        /// errorMessage. Errors from File.ReadAllBytes are not caught here.
        /// </summary>
        public static string UnZip(string filePath, string fileName, bool useBase64, out string errorMessage)
        {
            string buffer = "";
            if (File.Exists(filePath) == true)
            {
                byte[] inputBytes = File.ReadAllBytes(filePath);
                byte[] unZipBuffer = ZipHelper.UnZip(inputBytes, fileName, useBase64, out errorMessage);
                if (unZipBuffer == null)
                {
                    return buffer;
                }
                else
                {
                    // With useBase64 true, the inner call has already decoded the stored base64,
                    // so these bytes are the original content.
                    UTF8Encoding encoding = new UTF8Encoding();
                    buffer = encoding.GetString(unZipBuffer);
                }
            }
            else
            {
                errorMessage = "File Not Found";
            }
            return buffer;
        }
        #endregion
        /// <summary>
        /// Decodes a base64 text file into a binary file beside it with extension .bin, overwriting
        /// any existing file. For example, C:\data\mail.b64 becomes C:\data\mail.bin. It reads back
        /// what ToBase64File writes, one unbroken base64 run, so every full BufferSize chunk holds
        /// whole four-character groups.
        /// </summary>
        public static bool FromBase64File(string base64FileName, out string processedFileName, out string errorMessage)
        {
            errorMessage = "";
            processedFileName = "";
            FileStream fileFrom = null;
            FileStream fileTo = null;
            try
            {
                fileFrom = new FileStream(base64FileName, FileMode.Open);
                // processedFileName was just set to empty, so this branch always runs and the
                // output path is always derived from the input path.
                if (processedFileName.Length == 0)
                {
                    processedFileName = Path.ChangeExtension(base64FileName, ".bin");
                }
                fileTo = new FileStream(processedFileName, FileMode.Create);
                byte[] buffer = new byte[ZipHelper.BufferSize];
                int bytesRead;
                while ((bytesRead = fileFrom.Read(buffer, 0, buffer.Length)) > 0)
                {

                    // Convert the input string to a char array and then to a byte
                    // array.  If the string has unicode data, this step could cause
                    // data loss.
                    string base64CharString = System.Text.Encoding.UTF8.GetString(buffer, 0, bytesRead);
                    // A malformed chunk makes FromBase64String throw. The catch logs it and
                    // returns false, leaving a partly written .bin file behind.
                    byte[] bytesFrom = Convert.FromBase64String(base64CharString);
                    fileTo.Write(bytesFrom, 0, bytesFrom.Length);
                }
                fileTo.Flush();
                return true;
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
                // Errors go both to errorMessage and to the shared logger under the cache
                // category.
                Logger.Write(string.Format("Base64File-Exception:{0}", ex.ToString()), Categories.CACHE_CATEGORY, 0, 0, TraceEventType.Error);
                return false;
            }
            finally
            {
                try
                {
                    fileFrom.Close();
                }
                catch
                {
                }
                try
                {
                    fileTo.Close();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Returns the empty string both on failure and for an empty input, so callers tell the two
        /// apart by errorMessage.
        /// </summary>
        public static string FromBase64(string text, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                //Build new encoding converter
                UTF8Encoding encoder = new UTF8Encoding();
                Decoder utf8Decode = encoder.GetDecoder();

                // Convert the input string to a char array and then to a byte
                // array.  If the string has unicode data, this step could cause
                // data loss.
                byte[] todecode_byte = Convert.FromBase64String(text);
                // GetCharCount sizes the array first, so GetChars fills it exactly with no
                // trailing null characters.
                int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                char[] decoded_char = new char[charCount];
                utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
                return new String(decoded_char);
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
                return "";
            }
        }

        //Encode from ToBase64
        public static string ToBase64(string text, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // UTF-8, as FromBase64 decodes it, so any text round-trips through ToBase64 and
                // FromBase64.
                UTF8Encoding encoder = new UTF8Encoding();
                // A null text makes GetBytes throw, which the catch turns into an empty result
                // with the exception in errorMessage.
                byte[] encBytes = encoder.GetBytes(text);
                return Convert.ToBase64String(encBytes);
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
                return "";
            }
        }
        /// <summary>
        /// Encodes fileName as base64 into base64FileName, replacing any existing file, as one
        /// unbroken run with no line breaks. Because BufferSize is a multiple of 3, only the final
        /// chunk can carry '=' padding, so the output equals encoding the whole file at once.
        /// </summary>
        public static bool ToBase64File(string base64FileName, string fileName, string renameFile, out string errorMessage)
        {
            errorMessage = "";
            FileStream fileFrom = null;
            FileStream fileTo = null;
            try
            {
                fileFrom = new FileStream(fileName, FileMode.Open);
                fileTo = new FileStream(base64FileName, FileMode.Create);
                byte[] buffer = new byte[ZipHelper.BufferSize];
                int bytesRead;
                while ((bytesRead = fileFrom.Read(buffer, 0, buffer.Length)) > 0)
                {
                    string base64CharString = Convert.ToBase64String(buffer, 0, bytesRead);
                    // Base64 characters are all ASCII, so UTF-8 writes one byte per character.
                    byte[] bytesFrom = Encoding.UTF8.GetBytes(base64CharString);
                    fileTo.Write(bytesFrom, 0, bytesFrom.Length);
                }
                if (renameFile.Length == 0)
                {
                    renameFile = new FileInfo(fileName).Name;
                }
                fileTo.Flush();
                return true;
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
                Logger.Write(string.Format("Base64File-Exception:{0}", ex.ToString()), Categories.CACHE_CATEGORY, 0, 0, TraceEventType.Error);
                return false;
            }
            finally
            {
                try
                {
                    fileFrom.Close();
                }
                catch
                {
                }
                try
                {
                    fileTo.Close();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Creates zipFileName from the paths in files, optionally password protected, and writes
        /// the archive in one step at the end. The first Chilkat call that fails returns its
        /// LastErrorXml, so if any file cannot be appended, WriteZipAndClose is never reached. A
        /// null list or password throws inside the try and comes back through errorMessage.
        /// </summary>
        public static bool ZipFiles(List<AttachmentFilePathObject> files, string zipFileName, string password, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                Chilkat.Zip zip = new Chilkat.Zip();
                // Every Chilkat zip object in this class is unlocked with the same code before any
                // other call on it.
                if (!zip.UnlockComponent(Constants.ChilkatCodeZIP))
                {
                    errorMessage = zip.LastErrorXml;
                    return false;
                }
                if (!zip.NewZip(zipFileName))
                {
                    errorMessage = zip.LastErrorXml;
                    return false;
                }
                // An empty password leaves the archive unprotected.
                if (password.Length > 0)
                {
                    zip.SetPassword(password);
                    zip.PasswordProtect = true;
                }
                // Passed to AppendOneFileOrDir, so directories named in files are not walked
                // recursively.
                bool recurse = false;
                foreach (AttachmentFilePathObject file in files)
                {
                    if (!zip.AppendOneFileOrDir(file.FilePath, recurse))
                    {
                        errorMessage = zip.LastErrorXml;
                        return false;
                    }
                }
                if (!zip.WriteZipAndClose())
                {
                    errorMessage = zip.LastErrorXml;
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
                return false;
            }
        }
        public static bool ZipFile(string zipFileName, string fileName, string renameFile, bool useBase64, out string errorMessage)
        //zipFileName: Temp file path and full name to Zip file being created or gzip file in the case of base64Encoding
        //fileName: Temp file path and full name to file that will be Zipped AND/OR encoded to base64 so it can be stored as ascii
        //renameFile: File name without path to rename the file to when stored in the zip file
        //useBase64: True if you want the file Zipped and then encoded ie Base64
        //else false - The file will only be compressed using Zip
        {
            errorMessage = "";
            // Cleared first, so an AbortProcessing call left over from an earlier operation does
            // not cancel this one.
            _abortProcessing = false;

                    
            try
            {

                Zip zip = new Zip();
                if (zip.UnlockComponent(Constants.ChilkatCodeZIP) == true)
                {
                    // Events are enabled before the handlers are attached, so Chilkat raises
                    // OnAbortCheck and OnWriteZipPercentDone. Both handlers are static and feed
                    // the shared flag and progress event.
                    zip.EnableEvents = true;
                    zip.OnAbortCheck += new Zip.AbortCheckEventHandler(AbortCheckEventHandler);
                    // Chilkat's working files go to the temp folder returned by GetTempPath.
                    zip.TempDir = GetTempPath();
                    zip.OnWriteZipPercentDone += new Zip.WriteZipPercentDoneEventHandler(OnWriteZipPercentDone);
                    if (zip.NewZip(zipFileName) == true)
                    {
                        // Base64 path: the whole file is read into memory, encoded, and stored as
                        // a text entry named renameFile. UnZipFile with useBase64 true decodes it
                        // again.
                        if (useBase64 == true)
                        {
                            //Manually convert to base64
                            FileStream inStream = new FileStream(fileName, FileMode.Open);
                            byte[] buffer = new byte[inStream.Length];
                            inStream.Read(buffer, 0, (int)inStream.Length);
                            inStream.Close();
                            string Base64String = Convert.ToBase64String(buffer);
                            if (renameFile.Length == 0)
                            {
                                renameFile = new FileInfo(fileName).Name;
                            }
                            zip.AppendString(renameFile, Base64String);
                            bool outputSuccess = zip.WriteZipAndClose();
                            if (outputSuccess == false)
                            {
                                throw new Exception(zip.LastErrorXml);
                            }
                            else
                            {
                                zip = null;
                            }
                        }
                        else
                        {
                            // Plain path: the file is added from disk, and its entry is then
                            // renamed to renameFile, which defaults to the source file name.
                            bool appendSuccess = zip.AppendOneFileOrDir(fileName, false);
                            if (appendSuccess == false)
                            {
                                throw new Exception(zip.LastErrorXml);
                            }
                            if (renameFile.Length == 0)
                            {
                                renameFile = new FileInfo(fileName).Name;
                            }
                            // With a single file appended, the new entry sits at index 0. The
                            // count check turns an empty archive into a clear exception instead of
                            // a null entry.
                            if (zip.NumEntries == 0)
                            {
                                throw new Exception("ZipFile:Number of Entries = 0");
                            }
                            ZipEntry entry = zip.GetEntryByIndex(0);
                            entry.FileName = renameFile;
                            bool outputSuccess = zip.WriteZipAndClose();
                            if (outputSuccess == false)
                            {
                                throw new Exception(zip.LastErrorXml);
                            }
                            else
                            {
                                zip = null;
                            }
                        }
                        // Raised directly so subscribers see 100 percent once the zip is written,
                        // whatever the last Chilkat callback reported.
                        OnWriteZipPercentDone(null, new WriteZipPercentDoneEventArgs(100));
                        return true;
                    }
                    // Reached only when NewZip fails; the exception is caught below and logged
                    // there a second time with its stack.
                    Logger.Write(String.Format("ZipFile-Exception:{0}", zip.LastErrorXml), Categories.CACHE_CATEGORY, 0, 0, TraceEventType.Error);
                    throw new Exception(zip.LastErrorXml);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(String.Format("ZipFile-Exception:{0}", ex.ToString()), Categories.CACHE_CATEGORY, 0, 0, TraceEventType.Error);
                errorMessage = ex.ToString();
            }
            return false;
        }
        /// <summary>
        /// Chilkat calls this during evented operations; setting e.Abort to true stops the current
        /// one.
        /// </summary>
        static void AbortCheckEventHandler(object sender, AbortCheckEventArgs e)
        {
            //    The following one-liner will examine the _abortProcessing flag
            //    and automatically set e.Abort:
            e.Abort = _abortProcessing;
        }

        /// <summary>
        /// Tags the percentage as Zip and forwards it; with no subscribers it does nothing.
        /// </summary>
        private static void OnWriteZipPercentDone(object sender, WriteZipPercentDoneEventArgs e)
        {
            if (ZipUnZipProgressEvent != null)
            {
                ZipUnZipProgressEvent(ZipModeType.Zip, e.PercentDone);
            }
        }

        /// <summary>
        /// Builds an archive in memory that holds buffer as entry fileName, and returns the archive
        /// bytes, or null on failure. zipFileName only names the zip object, since WriteToMemory
        /// produces the result. UnZip(byte[], string, bool, out string) with the same fileName and
        /// useBase64 reverses it. With useBase64 true, the entry is base64 text about four thirds
        /// the size of buffer before compression.
        /// </summary>
        public static byte[] Zip(byte[] buffer, string zipFileName, string fileName, bool useBase64, out string errorMessage)
        {
            byte[] outputBuffer = null;
            errorMessage = "";
            try
            {
                Chilkat.Zip zip = new Chilkat.Zip();

                bool unlocked = zip.UnlockComponent(Constants.ChilkatCodeZIP);
                if (unlocked == true)
                {
                    zip.TempDir = GetTempPath();
                    bool success = zip.NewZip(zipFileName);
                    if (success == true)
                    {
                        if (useBase64 == true)
                        {
                            //Manually convert to base64
                            string Base64String = Convert.ToBase64String(buffer);
                            zip.AppendString(fileName, Base64String);
                        }
                        else
                        {
                            zip.AppendData(fileName, buffer);
                        }
                        outputBuffer = zip.WriteToMemory();
                    }
                    else
                    {
                        throw new Exception(zip.LastErrorXml);
                    }
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
            }
            return outputBuffer;
        }
        /// <summary>
        /// Compresses a string into an in-memory zip buffer.
        /// </summary>
        /// <param name="data">The text to compress.</param>
        /// <param name="errorMessage">Receives the error text on failure.</param>
        /// <returns>The zip buffer, or null on failure.</returns>
        public static byte[] Zip(string data, out string errorMessage)
        {
            byte[] outputBuffer = null;
            errorMessage = "";
            try
            {
                Chilkat.Zip zip = new Chilkat.Zip();

                bool unlocked = zip.UnlockComponent(Constants.ChilkatCodeZIP);
                if (unlocked == true)
                {
                    bool success = zip.NewZip("deleteme.zip");
                    if (success == true)
                    {
                        // Entry and zip names are fixed. UnZip(byte[], out string) ignores names
                        // and reads entry 0 with the same iso-8859-1 charset, so the two calls
                        // form a pair.
                        zip.AppendString2("deleteme.txt", data,"iso-8859-1");
                        outputBuffer = zip.WriteToMemory();
                    }
                    else
                    {
                        throw new Exception(zip.LastErrorXml);
                    }
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
            }
            return outputBuffer;
        }
        /// <summary>
        /// Same as the byte overload, but stores data through AppendUnicode as entry fileName;
        /// UnZipToUnicode reads a named entry back as a string.
        /// </summary>
        public static byte[] Zip(string data, string zipFileName, string fileName, out string errorMessage)
        {
            byte[] outputBuffer = null;
            errorMessage = "";
            try
            {
                Chilkat.Zip zip = new Chilkat.Zip();

                bool unlocked = zip.UnlockComponent(Constants.ChilkatCodeZIP);
                if (unlocked == true)
                {
                    zip.TempDir = GetTempPath();
                    bool success = zip.NewZip(zipFileName);
                    if (success == true)
                    {
                        zip.AppendUnicode(fileName, data);
                        outputBuffer = zip.WriteToMemory();
                    }
                    else
                    {
                        throw new Exception(zip.LastErrorXml);
                    }
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
            }
            return outputBuffer;
        }
        /// <summary>
        /// Wraps the byte overload for streams. It reads the whole input into memory, closes the
        /// input stream and returns the archive as a MemoryStream at position 0, or null on
        /// failure. Length is read before the try, so a stream that does not support it throws to
        /// the caller.
        /// </summary>
        public static Stream Zip(Stream stream, string zipFileName, string fileName, bool useBase64, out string errorMessage)
        {
            byte[] buffer = new byte[stream.Length];
            Stream outputStream = null;
            errorMessage = "";
            try
            {
                stream.Position = 0;
                stream.Read(buffer, 0, buffer.Length);
                stream.Close();
                byte[] zippedBuffer = Zip(buffer, zipFileName, fileName, useBase64, out errorMessage);
                if (zippedBuffer == null)
                {
                    return outputStream;
                }
                else
                {
                    outputStream = new MemoryStream(zippedBuffer);
                    outputStream.Position = 0;
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
            }
            return outputStream;
        }

        /// <summary>
        /// Opens a zip file on disk and extracts the entry named fileToUnzip, passing
        /// unzippedFilePath to Extract as the destination. Each failure throws into the catch, so
        /// errorMessage receives either Chilkat's LastErrorXml or a "Failed to locate" message. The
        /// finally closes the archive on every path, including success.
        /// </summary>
        public static bool UnZipFile(string zipFileName, string fileToUnzip, string unzippedFilePath, out string errorMessage)
        {
            errorMessage = "";
            // Cleared so a stale abort request does not cancel this extraction.
            _abortProcessing = false;
            Chilkat.Zip zip = new Chilkat.Zip();
            try
            {
                zip.EnableEvents = true;
                zip.OnUnzipPercentDone += new Zip.UnzipPercentDoneEventHandler(OnUnzipPercentDone);
                if (zip.UnlockComponent(Constants.ChilkatCodeZIP) == true)
                {
                    zip.OnAbortCheck += new Zip.AbortCheckEventHandler(AbortCheckEventHandler);

                    if (zip.OpenZip(zipFileName) == true)
                    {
                        ZipEntry entry = zip.GetEntryByName(fileToUnzip);
                        if (entry != null)
                        {
                            if (entry.Extract(unzippedFilePath) == true)
                            {
                                OnUnzipPercentDone(null, new UnzipPercentDoneEventArgs(100));
                                return true;
                            }
                            throw new Exception(entry.LastErrorXml);
                        }
                        throw new Exception(String.Format("Failed to locate {0} in zip file", fileToUnzip));
                    }
                    throw new Exception(zip.LastErrorXml);
                }
                throw new Exception(zip.LastErrorXml);
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
            }
            finally
            {
                try
                {
                    zip.CloseZip();
                }
                catch
                {
                }
            }
            return false;
        }
        /// <summary>
        /// Extracts one entry to a file named after the zip with extension .dat, returned through
        /// unZippedFileName; for example, C:\tmp\batch.zip gives C:\tmp\batch.dat. An empty
        /// fileName selects the first entry. The name is set before extraction, so it can be
        /// non-empty when the method returns false.
        /// </summary>
        public static bool UnZipFile(string fileName, string zipFileName, bool useBase64,
            out string unZippedFileName, out string errorMessage)
        {
            errorMessage = "";
            _abortProcessing = false;

            Chilkat.Zip zip = new Chilkat.Zip();
            unZippedFileName = "";
            try
            {
                if (zip.UnlockComponent(Constants.ChilkatCodeZIP) == true)
                {
                    zip.EnableEvents = true;                       
                    zip.OnAbortCheck += new Zip.AbortCheckEventHandler(AbortCheckEventHandler);
                    zip.OnUnzipPercentDone += new Zip.UnzipPercentDoneEventHandler(OnUnzipPercentDone);
                    zip.TempDir = GetTempPath();
                    if (zip.OpenZip(zipFileName) == true)
                    {
                        //Get the file to UnZip
                        unZippedFileName = Path.ChangeExtension(zipFileName, ".dat");
                        ZipEntry entry = null;
                        if (fileName.Length == 0)
                        {
                            entry = zip.GetEntryByIndex(0);
                        }
                        else
                        {
                            entry = zip.GetEntryByName(fileName);
                        }
                        if (entry != null)
                        {
                            // Reverses ZipFile's base64 path: the entry text is decoded and
                            // written in one piece, replacing any existing .dat file.
                            if (useBase64 == true)
                            {
                                string base64 = entry.InflateToString2();
                                byte[] buffer = Convert.FromBase64String(base64);
                                FileStream outStream = new FileStream(unZippedFileName, FileMode.Create);
                                outStream.Position = 0;
                                outStream.Write(buffer, 0, buffer.Length);
                                outStream.Flush();
                                outStream.Close();
                                OnUnzipPercentDone(null, new UnzipPercentDoneEventArgs(100));
                                return true;
                            }
                            // Plain path: Extract writes the entry into the temp folder under its
                            // stored name, and File.Move then relocates it. Move throws if the
                            // .dat file already exists, which ends in false.
                            if (entry.Extract(GetTempPath()) == false) 
                            {
                                throw new Exception(zip.LastErrorXml);
                            }
                            File.Move(Path.Combine(GetTempPath(),entry.FileName), unZippedFileName);
                            OnUnzipPercentDone(null, new UnzipPercentDoneEventArgs(100));
                            return true;
                        }
                        throw new Exception(String.Format("Failed to locate {0} in zip file", fileName));
                    }
                    throw new Exception(zip.LastErrorXml);
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
            }
            finally
            {
                try
                {
                    zip.CloseZip();
                }
                catch
                {
                }
            }
            return false;
        }
        /// <summary>
        /// Same as OnWriteZipPercentDone, but tags the percentage as UnZip.
        /// </summary>
        static void OnUnzipPercentDone(object sender, UnzipPercentDoneEventArgs e)
        {
            if (ZipUnZipProgressEvent != null)
            {
                ZipUnZipProgressEvent(ZipModeType.UnZip, e.PercentDone);
            }
        }
        /// <summary>
        /// Opens an in-memory archive and returns the named entry's text through InflateToString2.
        /// On any failure it returns an empty string with the reason in errorMessage, and the
        /// finally closes the archive.
        /// </summary>
        public static string UnZipToUnicode(byte[] buffer, string fileName, bool useBase64, out string errorMessage)
        {
            string outputString = "";
            errorMessage = "";
            Chilkat.Zip zip = new Chilkat.Zip();
            try
            {
                if (zip.UnlockComponent(Constants.ChilkatCodeZIP) == true)
                {
                    zip.TempDir = GetTempPath();
                    bool success = zip.OpenFromMemory(buffer);
                    if (success == true)
                    {
                        ZipEntry entry = zip.GetEntryByName(fileName);
                        if (entry != null)
                        {
                            outputString = entry.InflateToString2();
                        }
                        else
                        {
                            throw new Exception(String.Format("Failed to locate {0} in zip file", fileName));
                        }
                    }
                    else
                    {
                        throw new Exception(zip.LastErrorXml);
                    }
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
            }
            finally
            {
                try
                {
                    zip.CloseZip();
                }
                catch
                {
                }
            }
            return outputString;
        }
        /// <summary>
        /// Counterpart of Zip(string, out string). It opens the buffer, reads the first entry
        /// whatever its name, and decodes it as iso-8859-1. Each failure returns an empty string
        /// with its own message. A thrown exception reports Chilkat's LastErrorXml rather than the
        /// exception text.
        /// </summary>
        public static string UnZip(byte[] buffer, out string errorMessage)
        {
            errorMessage = "";
            string ziptext = "";
            Chilkat.Zip zip = new Chilkat.Zip();
            try
            {
                if (zip.UnlockComponent(Constants.ChilkatCodeZIP) == true)
                {
                    bool success = zip.OpenFromMemory(buffer);
                    if (success == false)
                    {
                        errorMessage = zip.LastErrorXml;
                        return ziptext;
                    }
                    ZipEntry entry = zip.GetEntryByIndex(0);
                    if (entry == null)
                    {
                        errorMessage = "Failed to find zip data";
                        return ziptext;
                    }
                    // A null result from InflateToString3 is treated as a decompression failure.
                    ziptext = entry.InflateToString3("iso-8859-1");
                    if (ziptext == null)
                    {
                        errorMessage = "Unable to decompress data";
                        return "";
                    }
                }
                return ziptext;
            }
            catch (System.Exception)
            {
                errorMessage = zip.LastErrorXml;
                return "";
            }
        }

        /// <summary>
        /// Counterpart of Zip(byte[], string, string, bool, out string). It finds fileName in the
        /// in-memory archive and returns its bytes, decoding the stored base64 text when useBase64
        /// is true, so useBase64 must match the value used when zipping. Returns null on failure.
        /// </summary>
        public static byte[] UnZip(byte[] buffer, string fileName, bool useBase64, out string errorMessage)
        {
            byte[] outputBuffer = null;
            errorMessage = "";
            Chilkat.Zip zip = new Chilkat.Zip();
            try
            {
                if (zip.UnlockComponent(Constants.ChilkatCodeZIP) == true)
                {
                    zip.TempDir = ZipHelper.GetTempPath();
                    bool success = zip.OpenFromMemory(buffer);
                    if (success == true)
                    {
                        ZipEntry entry = zip.GetEntryByName(fileName);
                        if (entry != null)
                        {
                            if (useBase64 == true)
                            {
                                string base64 = entry.InflateToString2();
                                outputBuffer = Convert.FromBase64String(base64);
                            }
                            else
                            {
                                outputBuffer = entry.Inflate();
                            }
                        }
                        else
                        {
                            throw new Exception(String.Format("Failed to locate {0} in zip file", fileName));
                        }
                    }
                    else
                    {
                        throw new Exception(zip.LastErrorXml);
                    }
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
            }
            finally
            {
                try
                {
                    zip.CloseZip();
                }
                catch
                {
                }
            }
            return outputBuffer;
        }
        /// <summary>
        /// Wraps the byte overload for streams, matching Zip(Stream, ...). It reads the whole input
        /// from the start, closes it, and returns the extracted bytes as a MemoryStream at position
        /// 0, or null on failure.
        /// </summary>
        public static Stream UnZip(Stream stream, string fileName, bool useBase64, out string errorMessage)
        {
            Stream outputStream = null;
            errorMessage = "";
            try
            {
                stream.Position = 0;
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                stream.Close();
                byte[] unzippedBuffer = UnZip(buffer, fileName, useBase64, out errorMessage);
                if (unzippedBuffer == null)
                {
                    return outputStream;
                }
                else
                {
                    outputStream = new MemoryStream(unzippedBuffer);
                    outputStream.Position = 0;
                }
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.ToString();
            }
            return outputStream;
        }
    }
}
