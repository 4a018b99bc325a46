/*
 * Start and Stop do nothing, and IsStarted always reports false.
 */
namespace FENRAVO.OmniTranslator.Service
{
   public class DesktopServer
   {
      public void Start()
      {
      }

      public bool IsStarted => false;

      public void Stop()
      {
      }
   }
}
