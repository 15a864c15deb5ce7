/*
 * Declares page, event and exception tracking calls that GASConnect resolves through
 * DependencyService.
 */
namespace BririDor.Dependencias
{
    public interface IGAService
    {
        void Track_App_Page(string PageNameToTrack);
        void Track_App_Event(string GAEventCategory, string EventToTrack);
        void Track_App_Exception(string ExceptionMessageToTrack, bool isFatalException);
    }
}
