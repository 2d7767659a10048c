/*
 * Names the two directions a file transfer can take: upload or download.
 */
namespace com.torratia.fileuploaddownload.common
{
	public enum FileTransferModeType
	{
		Upload,
		Download
	}
}
