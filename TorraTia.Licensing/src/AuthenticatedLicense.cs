namespace TorraTia.Licensing
{
    /// <summary>
    /// A licence the licence server has authenticated. Nothing here creates one: there is no key
    /// and no licence server, so the add-in's field of this type stays null.
    /// </summary>
    public class AuthenticatedLicense
    {
    }

    /// <summary>
    /// Watches a product's evaluation period (held as a field by the Outlook add-in, not created).
    /// </summary>
    public class EvaluationMonitor
    {
    }
}
