using System;
using System.Windows.Forms;

namespace com.torratia.outlookattachmenthandler
{
    /// <summary>
    /// user32's MessageBoxEx in managed form (there is no user32 under Mono): an OK box whose icon
    /// follows the MB_ICON* bits of the type.
    /// </summary>
    internal static class Win32Helper
    {
        internal static int MessageBoxEx(IntPtr hWnd, string text, string caption, uint type, ushort languageId)
        {
            MessageBoxIcon icon = MessageBoxIcon.None;
            switch (type & 0xF0)
            {
                case 0x10: icon = MessageBoxIcon.Error; break;
                case 0x20: icon = MessageBoxIcon.Question; break;
                case 0x30: icon = MessageBoxIcon.Warning; break;
                case 0x40: icon = MessageBoxIcon.Information; break;
            }
            return (int)MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
        }
    }
}
