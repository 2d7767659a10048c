/*
 * Bundles an FTPServers server row, attachment details and a download directory string as public
 * fields for callers to fill in after construction.
 */
using com.torratia.outlook.email;
using com.torratia.filetransfer.custom;
using com.torratia.common.controls.data;

namespace OutlookAttachmentHandler
{
	public class DownloadWorkerEventArgs
	{
		public FTPServers.ServerRow FTPServerRow;
        public TorraTiaAttachment TorraTiaAttachmentDetails;
        public string DownloadDirectory;
		
		public DownloadWorkerEventArgs()
		{
			// Only the directory gets a default, an empty string rather than null; the other two
			// fields stay null until assigned.
			DownloadDirectory = "";
		}
	}
}
