// Stand-in for the Chilkat library's HTML-to-XML component. The callers only create and unlock it;
// the stand-in has no licensing of its own, so unlocking always succeeds.
namespace Chilkat
{
    public class HtmlToXml
    {
        public bool UnlockComponent(string unlockCode)
        {
            return true;
        }
    }
}
