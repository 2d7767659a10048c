/*
 * Event data for a test send or receive: account settings and a message go in, and a Passed flag
 * (false until set) and the server's error message come out.
 */
using System;
using com.torratia.emaillibrary;
namespace com.torratia.emaillistener
{
    public class TestEmailEventArgs : EventArgs
    {
        public EmailSettingsEventArgs Emailsettings;
        public TorraTiaMailMessage Message;
        public Boolean Passed;
        public String EmailServerErrorMessage;
        public TestEmailEventArgs()
        {
            Emailsettings = new EmailSettingsEventArgs();
            Message = new TorraTiaMailMessage();
            EmailServerErrorMessage = "";
        }
    }
}
