using System.Windows.Forms;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener
{
    /// <summary>
    /// Base of the plug-in settings windows (loaded from "*action.dll"). The host sets EmailData
    /// (its accounts) and SelectedEmailAccountID (-1: none) before showing the window.
    /// </summary>
    public class PropertiesWindowBase : Form
    {
        public Persist EmailData = new Persist();
        public int SelectedEmailAccountID = -1;
    }
}
