// Stand-in for Plugin.Share, which the NuGet registry here does not serve: the share sheet of the
// stand-in phone writes what would be shared on the phone's output.
using System;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share
{
    public class CrossShare
    {
        public static CrossShare Current { get; } = new CrossShare();

        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            Console.WriteLine("share [" + options?.ChooserTitle + "]: " + message.Text + " " + message.Url);
            return Task.FromResult(true);
        }
    }
}

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class ShareOptions
    {
        public string ChooserTitle { get; set; }
    }
}
