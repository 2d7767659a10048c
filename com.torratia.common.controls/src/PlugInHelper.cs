/*
 * Installs and removes plug-in packages, which are zip archives carrying an installer.xml manifest
 * that lists each file's name, version and target directory, and finishes deferred work on a later
 * start. InstallPlugin unpacks any nested .eftp packages to the temp folder, reads each manifest,
 * checks the client, and extracts newer or missing files through InstallPlugInFile. Files that
 * cannot be written or deleted now are staged in the client's temp folder with an .instruct XML
 * file naming a COPY or DELETE action. PerformRestartActions later replays those files. The
 * manifest copied into the plug-in folder is what UnInstallAllPlugins and NumberOfPlugs later
 * enumerate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Chilkat;
using System.Diagnostics;
using System.Windows.Forms;
using com.torratia.emaillibrary;
using com.torratia.emaillistener;


namespace com.torratia.common.controls
{
  /// <summary>
  /// Provides helper routines to install the plug-ins 
  /// </summary>
  public class PlugInHelper
  {

    #region Signed
    #region Restart
    /// <summary>
    /// Replays every *.instruct file in the client's temp folder and returns true when any existed,
    /// even if some actions failed. Directory.GetFiles throws if that folder is missing, and
    /// nothing here catches it, nor XML load errors.
    /// </summary>
    public static bool PerformRestartActions(string clientID, out string errorMessage)
    {
      errorMessage = "";
      string[] tempFilesToDelete = Directory.GetFiles(ZipHelper.GetTempPath(clientID),
        "*.instruct");
      bool pendingInstructions = tempFilesToDelete.Length > 0;
      foreach (string restartXML in tempFilesToDelete)
      {
        XmlDocument instrutions = new XmlDocument();
        // A null resolver stops the loader from fetching external resources such as DTDs
        // referenced by the instruction file.
        instrutions.XmlResolver = null;
        instrutions.Load(restartXML);
        XmlNodeList files = instrutions.SelectNodes("//File");
        bool allSucceed = true;
        foreach (XmlNode file in files)
        {
          string fileName = file.Attributes["Name"].Value;
          string action = file.Attributes["Action"].Value;

          // Writers emit "COPY" and "DELETE", so the action is matched case-insensitively; any
          // other action is ignored and counts as success.
          switch (action.ToLower())
          {
            case "copy":
              {
                string targetDir = file.Attributes["Target"].Value;

                try
                {
                  // Path.Combine returns its second argument unchanged when that argument is
                  // rooted, so the full path stored in Name is used as is and the temp prefix only
                  // applies to relative names. A staged file that no longer exists counts as
                  // success.
                  if (File.Exists(Path.Combine(ZipHelper.GetTempPath(clientID),
                    fileName)))
                  {
                    // Name holds the full path of the deferred file, so the target takes only its file name.
                    File.Copy(Path.Combine(ZipHelper.GetTempPath(clientID),
                      fileName),
                      Path.Combine(targetDir,
                      Path.GetFileName(fileName)), true);
                    // The staged copy is removed only after the copy succeeds, so a failed copy
                    // leaves it for the next retry.
                    File.Delete(Path.Combine(ZipHelper.GetTempPath(clientID),
                      fileName));
                  }
                }
                catch
                {
                  errorMessage += string.Format(
                    "Failed to copy '{0}' to '{1}'.\r",
                    Path.Combine(ZipHelper.GetTempPath(clientID),
                      fileName),
                      targetDir
                    );
                  allSucceed = false;
                }
              }
              break;
            case "delete":
              {
                try
                {
                  if (File.Exists(Path.Combine(ZipHelper.GetTempPath(clientID),
                    fileName)))
                  {
                    File.Delete(Path.Combine(ZipHelper.GetTempPath(clientID),
                      fileName));
                  }
                }
                catch
                {
                  errorMessage += string.Format(
                    "Failed to delete '{0}'.\r",
                    Path.Combine(ZipHelper.GetTempPath(clientID),
                    fileName)
                    );
                  allSucceed = false;
                }

              }
              break;

          }



        }
        // An instruction file is removed only when all its entries succeeded, so a file that is
        // still locked is retried on the next call.
        if (allSucceed)
        {
          File.Delete(restartXML);
        }
      }



      return pendingInstructions;
    }

    #endregion

    #region Uninstall all
    /// <summary>
    /// Counts the installed manifests (*.installer.xml) in the plug-in folder; -1 means the folder
    /// could not be read.
    /// </summary>
    public static int NumberOfPlugs
    {
      get
      {
        int iValue = -1;
        try
        {
          iValue = new DirectoryInfo(ExtensionHandlerBase.PlugInFolderPath).GetFiles("*.installer.xml").Length;
        }
        catch
        {
          // silence
        }
        return iValue;
      }
    }

    /// <summary>
    /// Uninstalls every manifest in the plug-in folder, joining per-plug-in errors with "\r". It
    /// returns false when any message was collected, and pendingRestart is raised only by plug-ins
    /// that uninstalled successfully.
    /// </summary>
    public static bool UnInstallAllPlugins(string clientID, out bool pendingRestart, out string errorMessage)
    {

      pendingRestart = false;
      errorMessage = "";


      // Use our special plug in folder
      string fullPath = ExtensionHandlerBase.PlugInFolderPath;

      FileInfo[] installerFiles =
        new DirectoryInfo(fullPath).GetFiles("*.installer.xml");
      foreach (FileInfo installer in installerFiles)
      {
        bool pendingOperation = false;
        string errorMessagePerFile = "";
        if (!PlugInHelper.UnInstallPlugin(installer.FullName, clientID, out pendingOperation, out errorMessagePerFile))
        {
          if (errorMessage.Length > 0)
          {
            errorMessage += "\r";
          }
          errorMessage += errorMessagePerFile;

        }
        else if (pendingOperation)
        {
          pendingRestart = true;
        }

      }

      if (errorMessage.Length != 0)
      { return false; }

      return true;
    }
    #endregion

    #region Uninstall
    /// <summary>
    /// Takes the path of an installed manifest on disk, not a zip package, deletes each listed file
    /// that exists, then deletes the manifest itself. It returns false when the manifest is missing
    /// or the client is not listed.
    /// </summary>
    public static bool UnInstallPlugin(string plugInPath, string clientID, out bool pendingRestart, out string errorMessage)
    {
      pendingRestart = false;
      errorMessage = "";
      if (File.Exists(plugInPath))
      {

        XmlDocument instructions = new XmlDocument();
        instructions.XmlResolver = null;

        instructions.Load(plugInPath);
        if (errorMessage.Length == 0)
        {




          //
          // Check to see if a client is supported
          //

          bool clientSupported = false;


          // ClientName is a ';'-separated list compared case-insensitively; for "A;B" a clientID
          // of "b" matches. A manifest without a SupportedClient node makes this line throw.
          string[] supportedClients = instructions.SelectSingleNode("//SupportedClient").Attributes["ClientName"].Value.ToString().Split(';');

          foreach (string client in supportedClients)
          {
            if (string.Compare(client, clientID, true) == 0)
            {
              clientSupported = true;
              break;
            }
          }
          if (!clientSupported)
          {
            errorMessage = "Client Not Supported";
            return false;
          }

          XmlNodeList files = instructions.SelectNodes("//File");

          foreach (XmlNode file in files)
          {
            string fileName = file.Attributes["Name"].Value;
            string version = file.Attributes["Version"].Value;
            string targetDir = file.Attributes["TargetDirectory"].Value;
            string folder = "";
            try
            {
              // A TargetDirectory that names an Environment.SpecialFolder member (case-sensitive)
              // resolves to that folder. Any parse failure leaves folder empty, so the branches
              // below apply.
              Environment.SpecialFolder target = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), targetDir);
              folder = Environment.GetFolderPath(target);
            }
            catch
            {
            }
            if ((folder.Length == 0))
            {
              // Only the exact lower-case "plugin" maps to the plug-in folder; any other value is
              // used as a literal directory path.
              if (string.Compare(targetDir, "plugin") == 0)
              {
                folder = ExtensionHandlerBase.PlugInFolderPath;
              }
              else
              {
                folder = targetDir;
              }
            }

            string fullName = Path.Combine(folder, fileName);
            if (File.Exists(fullName))
            {

              bool addAsDelete = false;
              // The file to delete has been removed here or queued as a DELETE instruction; a
              // queued one only signals that a restart is pending.
              DeletePlugInFile(fullName, clientID, out addAsDelete, out errorMessage);
              if (addAsDelete)
              {
                pendingRestart = true;
              }
            }

          }
          // Purge the plugin
          try
          {
            // The manifest is removed last and errors are ignored, so a manifest that cannot be
            // deleted is simply left in place.
            File.Delete(plugInPath);
          }
          catch
          {
          }

          return true;
        }

      }
      return false;

    }
    #endregion

    #region Encrypted plug-ins
    /// <summary>
    /// Extracts every entry ending in ".eftp" into the shared temp path, which has no client
    /// suffix, and returns their paths. A file that does not open as a zip yields an empty list
    /// with no error, which the caller takes as a plain package.
    /// </summary>
    private static List<string> ExtractEncryptedPlugIns(string plugIn, out string errorMessage)
    {

      errorMessage = "";

      List<string> outPutPlugIn = new List<string>();
      //
      // Test to see if this file is a ZIP filebase
      //

      try
      {
        Zip myZip = new Zip();
        // A failed unlock is not reported; the method just returns an empty list.
        if (myZip.UnlockComponent(Constants.ChilkatCodeZIP))
        {

          if (myZip.OpenZip(plugIn))
          {
            for (int i = 0; i < myZip.NumEntries; i++)
            {
              ZipEntry entry = myZip.GetEntryByIndex(i);
              if (entry.FileName.EndsWith(".eftp"))
              {
                entry.Extract(ZipHelper.GetTempPath());
                outPutPlugIn.Add(
                  Path.Combine(
                  ZipHelper.GetTempPath(),
                  entry.FileName));
              }
            }
          }


        }
      }
      catch (Exception e)
      {
        // Any exception is passed back as text, and InstallPlugin then stops before installing
        // anything.
        errorMessage = e.ToString();
      }

      return outPutPlugIn;
    }
    #endregion

    #region Install
    /// <summary>
    /// Installs a package for one client. It returns true only when errorMessage ends empty, and it
    /// raises pendingRestart when any file had to be staged for a later copy.
    /// </summary>
    public static bool InstallPlugin(string plugIn, string clientID, out bool pendingRestart, out string errorMessage)
    {
      pendingRestart = false;
      errorMessage = "";
      bool isEncryptedPlugIn = true;

      if (File.Exists(plugIn))
      {
        List<string> sanitizedPlugIns =
          ExtractEncryptedPlugIns(plugIn, out errorMessage);

        if (errorMessage.Length > 0)
        {
          return false;
        }
        // With no nested packages, the package file itself is read as the manifest-bearing zip.
        if (sanitizedPlugIns.Count == 0)
        {
          // This is an unencrypted plug in 
          // the plugIn will act as the de-encrypted file
          sanitizedPlugIns.Add(plugIn);
          // The flag keeps the caller's original file from being deleted by the temp cleanup
          // below.
          isEncryptedPlugIn = false;
        }
        foreach (string sanitizePlugIn in sanitizedPlugIns)
        {
          // GetInstallerXml assigns errorMessage afresh, so messages from an earlier package in
          // this loop are replaced. The final result therefore reflects the last package
          // processed.
          XmlDocument instructions = GetInstallerXml(
            sanitizePlugIn, out errorMessage);
          if (errorMessage.Length == 0)
          {

            //
            // Check to see if a client is supported
            //

            bool clientSupported = false;


            string[] supportedClients = instructions.SelectSingleNode("//SupportedClient").Attributes["ClientName"].Value.ToString().Split(';');

            foreach (string client in supportedClients)
            {
              if (string.Compare(client, clientID, true) == 0)
              {
                clientSupported = true;
                break;
              }
            }
            // An unsupported client skips this package but leaves its message set, which makes the
            // call return false unless a later package resets it.
            if (!clientSupported)
            {
              errorMessage = "Client Not Supported";
              continue;
            }

            XmlNodeList files = instructions.SelectNodes("//File");

            foreach (XmlNode file in files)
            {
              string fileName = file.Attributes["Name"].Value;
              string version = file.Attributes["Version"].Value;
              string targetDir = file.Attributes["TargetDirectory"].Value;
              string folder = "";
              try
              {
                // Folder resolution matches UnInstallPlugin, so install and uninstall look for a
                // file in the same place.
                Environment.SpecialFolder target = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), targetDir);
                folder = Environment.GetFolderPath(target);
              }
              catch
              {
              }
              if ((folder.Length == 0))
              {
                if (string.Compare(targetDir, "plugin") == 0)
                {
                  folder = ExtensionHandlerBase.PlugInFolderPath;
                }
                else
                {
                  folder = targetDir;
                }

              }

              if (File.Exists(Path.Combine(folder, fileName)))
              {
                if (version.Length > 0)
                {
                  FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(folder, fileName));
                  Version v1 = new Version(version);
                  Version v2 = new Version(fileVersion.FileVersion);
                  // Only a package file newer than the installed one replaces it.
                  if (v1.CompareTo(v2) == 1 || version.Length == 0)
                  {
                    string err = "";
                    bool hadToDefer = false;
                    // Errors from each file are appended so that all of them are reported
                    // together.
                    InstallPlugInFile(sanitizePlugIn, fileName, folder,
                      clientID, out hadToDefer, out err);
                    errorMessage += err;
                    if (hadToDefer)
                    {
                      pendingRestart = true;
                    }
                  }

                }
              }
              else
              {
                // this is a brand new plug-in
                string err = "";
                // A file missing from the target is always extracted, whatever version the
                // manifest gives.
                bool hadToDefer = false;
                InstallPlugInFile(sanitizePlugIn, fileName, folder,
                  clientID, out hadToDefer, out err);
                errorMessage += err;
                if (hadToDefer)
                {
                  pendingRestart = true;
                }

              }




            }



            // Now copy the .installer.xml along side the plug-in
            string copyError;
            // Extracting the manifest into the plug-in folder is what lets UnInstallAllPlugins and
            // NumberOfPlugs find this plug-in later.
            CopyInstallerXml(sanitizePlugIn, clientID, out copyError);
            errorMessage += copyError;


            // Remove the temp location
            if (isEncryptedPlugIn && File.Exists(sanitizePlugIn))
            {
              try
              {
                File.Delete(sanitizePlugIn);
              }
              catch
              {
              }
            }


          }


        }
        // The package counts as successful only when no file, manifest copy or client check left a
        // message.
        return errorMessage.Length == 0;
      }
      return false;
    }

    #endregion

    #region File operations
    /// <summary>
    /// Returns true only when the file was deleted at once. A locked file instead gets a DELETE
    /// instruction in the client temp folder and sets pendingOperation. Every exception, including
    /// a failure to save the instruction, is swallowed.
    /// </summary>
    private static bool DeletePlugInFile(string plugIn, string clientCode, out bool pendingOperation, out string errorMessage)
    {
      pendingOperation = false;
      errorMessage = "";
      bool deleted = false;
      try
      {
        if (File.Exists(plugIn))
        {
          try
          {
            File.Delete(plugIn);
            deleted = true;
          }
          catch
          {
          }
          if (!deleted)
          {

            pendingOperation = true;
            // It didn't work so the client must be running, or the file is not avaliable
            // There for we need to put in the pending list
            XmlDocument doc = CreateInstructionDocument();
            XmlNode mainNode = doc.CreateElement("File");
            doc.FirstChild.AppendChild(mainNode);
            XmlAttribute nameAttribute = doc.CreateAttribute("Name");
            // plugIn is the full path built by UnInstallPlugin, so Path.Combine yields that path
            // itself and PerformRestartActions deletes the original location.
            nameAttribute.Value = Path.Combine(ZipHelper.GetTempPath(clientCode), plugIn);
            mainNode.Attributes.Append(nameAttribute);



            XmlAttribute actionAttribute = doc.CreateAttribute("Action");
            actionAttribute.Value = "DELETE";
            mainNode.Attributes.Append(actionAttribute);
            // Write the instruct File
            doc.Save(Path.Combine(ZipHelper.GetTempPath(clientCode), new FileInfo(plugIn).Name + ".instruct"));
          }
        }
      }
      catch
      {
        // Silence, we dont really want to make a mess
      }

      // deleted stays false both for a queued delete and for a file that was already missing.
      return deleted;
    }

    /// <summary>
    /// Tries to extract one entry into targetDir. If that fails, it stages the entry in the client
    /// temp folder and queues a COPY instruction. It always returns true, so callers must read
    /// errorMessage and pendingOperation instead.
    /// </summary>
    private static bool InstallPlugInFile(string plugIn, string fileName, string targetDir,
      string clientCode, out bool pendingOperation, out string errorMessage)
    {
      errorMessage = "";
      pendingOperation = false;
      string uncompressErrorMessage = "";
      if (!ZipHelper.UnZipFile(plugIn, fileName, targetDir, out uncompressErrorMessage))
      {
        // copy the file if we cant get to it
        if (!ZipHelper.UnZipFile(plugIn, fileName, ZipHelper.GetTempPath(clientCode), out uncompressErrorMessage))
        {
          // We were unable to decompress the dll so we should fault this file
          errorMessage += string.Format("Unable to write '{0}' to '{1}\r",
            fileName, new FileInfo(Application.ExecutablePath).DirectoryName);
          errorMessage += uncompressErrorMessage + "\r";
        }
        else
        {
          // The staged file now sits in temp. PerformRestartActions copies it to Target under its
          // own file name, then deletes it.
          pendingOperation = true;
          XmlDocument doc = CreateInstructionDocument();
          XmlNode mainNode = doc.CreateElement("File");
          doc.FirstChild.AppendChild(mainNode);
          XmlAttribute nameAttribute = doc.CreateAttribute("Name");
          // Name stores the full staged path, which the restart step relies on to find the file.
          nameAttribute.Value = Path.Combine(ZipHelper.GetTempPath(clientCode), fileName);
          mainNode.Attributes.Append(nameAttribute);



          XmlAttribute actionAttribute = doc.CreateAttribute("Action");
          actionAttribute.Value = "COPY";
          mainNode.Attributes.Append(actionAttribute);


          XmlAttribute targetAttribute = doc.CreateAttribute("Target");
          targetAttribute.Value = targetDir;
          mainNode.Attributes.Append(targetAttribute);

          // The instruction is keyed by the entry name, so staging the same name again overwrites
          // the earlier instruction.
          doc.Save(Path.Combine(ZipHelper.GetTempPath(clientCode), fileName + ".instruct"));

        }
      }

      return true;
    }

    /// <summary>
    /// Builds an empty document whose root element is "instruction". Callers append File elements
    /// under FirstChild, and the restart step finds them with //File at any depth.
    /// </summary>
    private static XmlDocument CreateInstructionDocument()
    {
      XmlDocument doc = new XmlDocument();
      XmlNode xmlNode = doc.CreateNode(XmlNodeType.Element, "instruction", "");
      doc.AppendChild(xmlNode);
      return doc;
    }

    /// <summary>
    /// Extracts the first zip entry whose name ends in "installer.xml" into the plug-in folder.
    /// Failures, including a missing entry, are returned as exception text rather than thrown.
    /// </summary>
    private static bool CopyInstallerXml(string plugIn, string clientCode, out string errorMessage)
    {
      errorMessage = "";
      bool copiedInstallerSafely = false;

      Zip myZip = new Zip();
      try
      {
        if (myZip.UnlockComponent(Constants.ChilkatCodeZIP))
        {
          if (myZip.OpenZip(plugIn))
          {
            for (int i = 0; i < myZip.NumEntries; i++)
            {
              ZipEntry entry = myZip.GetEntryByIndex(i);
              if (entry.FileName.EndsWith("installer.xml"))
              {
                // A failed extract throws with the entry's error XML so that the catch below
                // reports it.
                if (!entry.Extract(ExtensionHandlerBase.PlugInFolderPath))
                {
                  throw new Exception(entry.LastErrorXml);
                }
                else
                {
                  copiedInstallerSafely = true;
                  break;
                }
              }


            }
            if (!copiedInstallerSafely)
            {
              throw new Exception("Installer XML not found in Plug-in Installer");
            }
          }
          else
          {
            throw new Exception(myZip.LastErrorXml);
          }



        }

      }
      catch (Exception e)
      {
        errorMessage = e.ToString();
      }
      finally
      {
        try
        {
          // CloseZip runs whether or not extraction succeeded; its own errors are ignored so they
          // cannot hide the real message.
          myZip.CloseZip();
        }
        catch
        {
        }
      }


      return copiedInstallerSafely;


    }

    /// <summary>
    /// Gets the installer XML from the plugIn
    /// </summary>
    /// <param name="plugIn"></param>
    /// <param name="errorMessage"></param>
    /// <returns></returns>
    private static XmlDocument GetInstallerXml(string plugIn, out string errorMessage)
    {
      // On any failure the method returns an empty XmlDocument together with a message, so callers
      // must check errorMessage before querying the document.
      errorMessage = "";
      XmlDocument myDoc = new XmlDocument();
      myDoc.XmlResolver = null;
      Zip myZip = new Zip();
      string installerDocText = "";
      try
      {
        if (myZip.UnlockComponent(Constants.ChilkatCodeZIP))
        {
          if (myZip.OpenZip(plugIn))
          {
            for (int i = 0; i < myZip.NumEntries; i++)
            {
              ZipEntry entry = myZip.GetEntryByIndex(i);
              if (entry.FileName.EndsWith("installer.xml"))
              {
                // The entry is inflated as UTF-8 text and parsed in memory, so nothing is written
                // to disk; only the first matching entry is used.
                installerDocText = entry.InflateToString3("UTF-8");
                myDoc.LoadXml(installerDocText);
                break;

              }
            }
            // An empty string means either that no entry matched or that the matching entry was
            // empty, and both are reported as missing.
            if (installerDocText.Length == 0)
            {
              throw new Exception("Installer XML not found in Plug-in Installer");
            }
          }
          else
          {
            throw new Exception(myZip.LastErrorXml);
          }



        }

      }
      catch (Exception e)
      {
        // The exception text, for example from invalid XML in the manifest, becomes the error that
        // InstallPlugin checks.
        errorMessage = e.ToString();
      }
      finally
      {
        try
        {
          myZip.CloseZip();
        }
        catch
        {
        }
      }



      return myDoc;
    }
    #endregion
    #endregion
  }
}
