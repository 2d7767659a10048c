using System;
using System.Windows.Forms;
using com.torratia.emaillistener;

namespace com.torratia.common.controls
{
	/// <summary>
	/// Helpers for the controls of the dialogs.
	/// </summary>
	public class ControlHelper
	{
		/// <summary>
		/// Selects the ComboBoxItem whose value is itemValue (case ignored); leaves the selection
		/// as it is when there is none.
		/// </summary>
		public static void SelectComboBoxItem(ComboBox comboBox, string itemValue)
		{
			foreach (ComboBoxItem item in comboBox.Items)
			{
				if (String.Compare(item.ItemValue.ToString(), itemValue, true) == 0)
				{
					comboBox.SelectedItem = item;
					return;
				}
			}
		}
	}
}
