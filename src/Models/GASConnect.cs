using BririDor.Dependencias;
using Xamarin.Forms;

namespace BririDor.Models
{
    public class GASConnect
    {
        /// <summary>
        /// Track the selected item of the app in an oraginize way in GA
        /// </summary>
        public static void Track_App_Page(string PageNameToTrack)
        {
            // Every failure is swallowed, including when no IGAService is registered, so tracking
            // never throws to the caller.
            try
            {
                DependencyService.Get<IGAService>().Track_App_Page(PageNameToTrack);
            }
            catch { }
        }
        /// <summary>
        /// helps in GA analitics to measure how category user using appliction
        /// </summary>
        public static void Track_App_Event(string GAEventCategory, string EventToTrack)
        {
            try
            {
                // A null GAEventCategory throws here, is caught, and the event is dropped.
                DependencyService.Get<IGAService>().Track_App_Event(GAEventCategory.ToString(), EventToTrack);
            }
            catch { }
        }
        /// <summary>
        /// help GA to analyze the fatal erro that occured while app usage by user and also with handled exception.
        /// </summary>
        public static void Track_App_Exception(string ExceptionMessageToTrack, bool isFatalException)
        {
            // Both handled and fatal exceptions are reported through the same call, and
            // isFatalException is passed through unchanged.
            try
            {
                DependencyService.Get<IGAService>().Track_App_Exception(ExceptionMessageToTrack, isFatalException);
            }
            catch { }
        }
    }
}
