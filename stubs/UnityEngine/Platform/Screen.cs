// Stand-in for Unity's UnityEngine.Screen with ScreenOrientation and SleepTimeout. The screen is 1024 x 768;
// setting a portrait or landscape orientation turns the size to match, as a device does.
namespace UnityEngine
{
    /// <summary>
    /// Width and height are plain fields, not a real display, and setting AutoRotation leaves them
    /// unchanged, whereas Unity follows the device.
    /// </summary>
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        static int s_Width = 1024, s_Height = 768;
        static ScreenOrientation s_Orientation = ScreenOrientation.LandscapeLeft;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static ScreenOrientation orientation
        {
            get { return s_Orientation; }
            set
            {
                s_Orientation = value;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                if ((portrait && s_Width > s_Height) || (landscape && s_Height > s_Width)) { int t = s_Width; s_Width = s_Height; s_Height = t; }
            }
        }
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        /// <summary>
        /// The value is only stored here, whereas Unity also applies it to the device's screen
        /// dimming.
        /// </summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        internal static void ResetState()
        {
            s_Width = 1024; s_Height = 768; s_Orientation = ScreenOrientation.LandscapeLeft;
            autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
        }
    }
}
