namespace OutlookAttachmentHandler
{
	/// <summary>
	/// State of the add-in's outgoing processing (held in ThisAddIn, not read).
	/// </summary>
	public class OutgoingStatus
	{
	}
}
