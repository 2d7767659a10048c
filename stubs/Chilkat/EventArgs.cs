// Stand-in for the Chilkat library: the progress and abort event arguments its components raise.
namespace Chilkat
{
    public class AbortCheckEventArgs : System.EventArgs
    {
        public bool Abort { get; set; }
    }

    public class WriteZipPercentDoneEventArgs : System.EventArgs
    {
        public WriteZipPercentDoneEventArgs(int percentDone) { PercentDone = percentDone; }
        public int PercentDone { get; private set; }
    }

    public class UnzipPercentDoneEventArgs : System.EventArgs
    {
        public UnzipPercentDoneEventArgs(int percentDone) { PercentDone = percentDone; }
        public int PercentDone { get; private set; }
    }

    public class MailPercentDoneEventArgs : System.EventArgs
    {
        public MailPercentDoneEventArgs(int percentDone) { PercentDone = percentDone; }
        public int PercentDone { get; private set; }
    }
}
