using System;
using System.IO;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Gives CheckEmail an account's filters from the account data set and carries out the Save
    /// action.
    /// </summary>
    public class EmailDataHandler
    {
        Persist persistData;

        public EmailDataHandler(ref Persist persistData)
        {
            this.persistData = persistData;
        }

        public EmailFilters Filters(int accountID)
        {
            return new EmailFilters(persistData, accountID);
        }

        /// <summary>
        /// Writes an attachment into the folder named by the action's value. An existing file is
        /// kept and the new one gets a _1, _2 ... suffix.
        /// </summary>
        public bool SaveAttachment(byte[] data, string fileName, string contentType, string value)
        {
            Directory.CreateDirectory(value);
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            string path = Path.Combine(value, name + extension);
            for (int index = 1; File.Exists(path); index++)
            {
                path = Path.Combine(value, name + "_" + index + extension);
            }
            File.WriteAllBytes(path, data);
            return true;
        }
    }
}
