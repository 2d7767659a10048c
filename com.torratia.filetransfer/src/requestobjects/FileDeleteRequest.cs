/*
 * Builds a request that carries only the name passed to its constructor, stored in RequestBase's
 * Name.
 */
namespace com.torratia.filetransfer.requestobjects
{
	public class FileDeleteRequest : RequestBase
	{
		public FileDeleteRequest(string name)
		{
			Name = name;
		}
	}
}
