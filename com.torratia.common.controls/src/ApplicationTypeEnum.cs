namespace com.torratia.common.controls
{
	/// <summary>
	/// The kind of program that shows the wizard. A Desktop program gets 0 instead of -1 as the
	/// days-back default.
	/// </summary>
	public enum ApplicationTypeEnum
	{
		Service = 0,
		Desktop
	}
}
