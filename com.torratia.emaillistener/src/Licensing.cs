namespace com.torratia.emaillistener
{
    /// <summary>
    /// The licence state of one component, as handed to ProcessEmail.LicenseComponentInitiated
    /// and copied onto the matching PlugInAttribute. A new instance is Unlicensed.
    /// </summary>
    public class Licensing
    {
        public enum LicenseStateEnum
        {
            Unlicensed,
            Expired
        }

        public string ComponentID = "";
        public LicenseStateEnum LicenseState = LicenseStateEnum.Unlicensed;
        public string LicenseKey = "";
    }
}
