using System.Windows.Forms;

namespace com.torratia.common.controls
{
	/// <summary>
	/// Lets EmailWizard.SetLabelControl re-enter itself on the label's own thread through Invoke.
	/// </summary>
	internal delegate void SetLabelControlCallback(Label control, string value);
}
