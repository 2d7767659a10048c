/*
 * Declares the callback signatures for upload events (a file name, a total part count, or a
 * failure with its exception) and for percent progress.
 */
using System;

namespace com.torratia.fileuploaddownload.common
{
	public delegate void UploadFileEventHandler (object source , string fileName);
	public delegate void UploadFileTotalPartsCountEventHandler (object source , int totalParts);
	public delegate void UploadFileExceptionEventHandler (object source , string fileName, Exception exception);
	/// <summary>
	/// Unlike the upload handlers, this carries no source object; the mode tells upload progress
	/// from download progress.
	/// </summary>
	public delegate void FileProgressEventHandler (FileTransferModeType ftpMode, int percentDone);
}
