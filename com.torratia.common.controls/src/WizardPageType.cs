namespace com.torratia.common.controls
{
	/// <summary>
	/// The wizard's pages. The values follow the tab order of emailSetupWizard, because
	/// CurrentTab and SetCurrentTab convert between them and the selected index.
	/// </summary>
	public enum WizardPageType
	{
		Basic = 0,
		Auto = 1,
		Manual = 2,
		Outlook = 3
	}
}
