namespace com.torratia.emaillistener
{
    /// <summary>
    /// An entry of a ComboBox or list box: the text shown and the value behind it.
    /// </summary>
    public class ComboBoxItem
    {
        public string ItemDisplay;
        public object ItemValue;

        public ComboBoxItem(string itemDisplay, object itemValue)
        {
            ItemDisplay = itemDisplay;
            ItemValue = itemValue;
        }

        public override string ToString()
        {
            return ItemDisplay;
        }
    }
}
