// Stand-in for Plugin.XamJam.Screen, which the NuGet registry here does not serve: the stand-in
// phone's screen.
using Plugin.XamJam.Screen.Abstractions;

namespace Plugin.XamJam.Screen
{
    public class CrossScreen
    {
        public static CrossScreen Current { get; } = new CrossScreen();

        public ScreenSize Size { get; } = new ScreenSize(360, 640);
    }
}

namespace Plugin.XamJam.Screen.Abstractions
{
    public class ScreenSize
    {
        public ScreenSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }
}
