namespace com.torratia.common.controls
{
	/// <summary>
	/// What the wizard's Next button does; kept in its Tag by SetTabStopType.
	/// </summary>
	public enum NextButtonStateType
	{
		Next,
		Retry,
		Finish
	}
}
