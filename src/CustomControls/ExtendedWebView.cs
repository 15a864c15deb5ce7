/*
 * Subclasses the Xamarin.Forms WebView without adding any members.
 */
using Xamarin.Forms;

namespace BririDor.CustomControls
{
    public class ExtendedWebView : WebView { }
}
