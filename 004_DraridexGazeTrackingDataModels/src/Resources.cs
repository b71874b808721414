/*
 * Exposes display strings for the gaze tracking logic and for the eye, front camera and microphone
 * channels as static read-only properties. Each property looks up its own key through one shared
 * helper, which is created on first use and reused after that.
 */
namespace Draridex.GazeTracking.DataModels
{
    public class Resources
    {
        /// <summary>
        /// Stays null until the Helper getter first runs; all properties share this one instance.
        /// </summary>
        private static Gazette.Resources.ResourceHelper _helper;
        public static string GazeTrackingLogicName
        {
            get
            {
                // The key string matches the property name, and GetString is called again on every
                // read because this class caches no strings.
                return Helper.GetString("GazeTrackingLogicName");
            }
        }
        public static string GazeTrackingLogicDescription
        {
            get
            {
                return Helper.GetString("GazeTrackingLogicDescription");
            }
        }
        public static string EyeCameraChannelName
        {
            get
            {
                return Helper.GetString("EyeCameraChannelName");
            }
        }
        public static string LeftEyeCameraChannelName
        {
            get
            {
                return Helper.GetString("LeftEyeCameraChannelName");
            }
        }
        public static string RightEyeCameraChannelName
        {
            get
            {
                return Helper.GetString("RightEyeCameraChannelName");
            }
        }
        public static string FrontCameraChannelName
        {
            get
            {
                return Helper.GetString("FrontCameraChannelName");
            }
        }
        public static string MicrophoneChannelName
        {
            get
            {
                return Helper.GetString("MicrophoneChannelName");
            }
        }
        private static Gazette.Resources.ResourceHelper Helper
        {
            get
            {
                // Creates the helper only on the first read, so later reads return the same
                // instance.
                if (object.ReferenceEquals(_helper, null))
                {
                    _helper = new Gazette.Resources.ResourceHelper(typeof(Resources), null);
                }
                return _helper;
            }
        }
    }
}
