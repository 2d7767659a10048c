/*
 * Fields shared by every request: its name, source, result, response text, raw XML, target
 * address, key, protection and license state. The attachment size is kept within FileTransfer's
 * limits, and the ID becomes a new GUID on its first read.
 */
using System;

using com.torratia;
using com.torratia.emaillistener;

namespace com.torratia.filetransfer
{
	namespace requestobjects
	{
		public class RequestBase
		{
			public string Name = "";
			private string _id;
			public RequestSourceType RequestSource;
			public ResultType Result;
			public string Response = "";

			public string RawXml = "";
			public string RawOuterXml = "";
			public string TargetEmailAddress = "";
			public string EncryptionKey = "";
			public string TargetName = "";

			public ProtectionTypeEnum ProtectionType = ProtectionTypeEnum.Enhanced;
			public Licensing.LicenseStateEnum LicenseState = Licensing.LicenseStateEnum.Unlicensed;

			public long _emailAttachmentSize = FileTransfer.DefaultAttachmentSizeInBytes;

			public long EmailAttachmentSizeInBytes
			{
				get
				{
					return _emailAttachmentSize;
				}
				set
				{
					// A value of 0 is stored as given. A value below the minimum, negatives
					// included, is raised to the minimum, and one above the maximum is lowered to
					// it.
					if (value < FileTransfer.MinimumAttachmentSizeInBytes && value != 0)
					{
						_emailAttachmentSize = FileTransfer.MinimumAttachmentSizeInBytes;
					}
					else if (value > FileTransfer.MaximumAttachmentSizeInBytes)
					{
						_emailAttachmentSize = FileTransfer.MaximumAttachmentSizeInBytes;
					}
					else
					{
						_emailAttachmentSize = value;
					}

				}
			}

			public string ID
			{
				// The first read creates a GUID and keeps it. Setting null makes the next read
				// create a new one.
				get { return _id ?? (_id = Guid.NewGuid().ToString()); }
				set { _id = value; }
			}

		}



	}



}
