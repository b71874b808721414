/*
 * Holds the user-scoped gaze tracking settings: the video folder name and the eye and front camera
 * file name suffixes, the eye camera region of interest, the gaze marker's color, size mode, size
 * and growing speed, the gaze position and timestamp recording flags, the calibration marker size
 * and the display intensity. Each property's getter and setter read and write the same string key
 * through the inherited indexer, and the getter casts the stored object back to the property's
 * type. Defaults come from the DefaultSettingValue attribute strings, which are converted to the
 * property type. Dispose() runs Dispose(true) and then suppresses finalization, and both Dispose
 * branches reach ReleaseUnmanagedResources, which has an empty body.
 */
namespace Draridex.GazeTracking.DataModels {
    using System.Configuration;
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media;
    using System.Runtime.ExceptionServices;   
    using System.Runtime.InteropServices;

    
    /// <summary>
    /// Default logic settings for the <see cref="GazeTrackingLogic"/>.
    /// </summary>
    
    [
    global::System.Reflection.DefaultMemberAttribute("Item")
    ]
    public class GazeTrackingLogicSettings : global::Gazette.Configuration.AutoUpgradeApplicationSettingsBase, global::System.IDisposable {
        
        /// <summary>
        /// The default is an empty string, and the user-scoped attribute lets each user store a
        /// different value.
        /// </summary>
        [
        global::System.Configuration.DefaultSettingValueAttribute(""), 
        global::System.Configuration.UserScopedSettingAttribute()
        ]
        public string VideoFolderName {
            get {
                // The getter and setter must use the same key string, or a value that was written
                // would not be the one read back.
                return ((string)(this["VideoFolderName"]));
            }
            set {
                this["VideoFolderName"] = value;
            }
        }
        
        [
        global::System.Configuration.DefaultSettingValueAttribute(""), 
        global::System.Configuration.UserScopedSettingAttribute()
        ]
        public string EyeCameraChannelFileNameSuffix {
            get {
                return ((string)(this["EyeCameraChannelFileNameSuffix"]));
            }
            set {
                this["EyeCameraChannelFileNameSuffix"] = value;
            }
        }
        
        [
        global::System.Configuration.DefaultSettingValueAttribute(""), 
        global::System.Configuration.UserScopedSettingAttribute()
        ]
        public string FrontCameraChannelFileNameSuffix {
            get {
                return ((string)(this["FrontCameraChannelFileNameSuffix"]));
            }
            set {
                this["FrontCameraChannelFileNameSuffix"] = value;
            }
        }
        
        /// <summary>
        /// The default string is parsed as X,Y,Width,Height, so the starting region is at the
        /// origin with zero width and height.
        /// </summary>
        [
        global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0"), 
        global::System.Configuration.UserScopedSettingAttribute()
        ]
        public System.Windows.Int32Rect EyeCameraRoi {
            get {
                // This is an unboxing cast, so it throws InvalidCastException if anything other
                // than an Int32Rect was stored under this key.
                return ((global::System.Windows.Int32Rect)(this["EyeCameraRoi"]));
            }
            set {
                this["EyeCameraRoi"] = value;
            }
        }

        /// <summary>
        /// The color, that the gaze position marker has.
        /// </summary>

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("Red")]
        public System.Windows.Media.Color GazePositionMarkerColor {
            get {
                // The default "Red" is converted by name, giving opaque red with alpha 255, red
                // 255, green 0 and blue 0.
                return ((global::System.Windows.Media.Color)(this["GazePositionMarkerColor"]));
            }
            set {
                this["GazePositionMarkerColor"] = value;
            }
        }
        
        /// <summary>
        /// Flag indicating whether the gaze position marker has a static (size) or a dynamic size, which
        /// only occurs when the user is actually fixating the gaze position marker.
        /// </summary>
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Dynamic")]
        public GazePositionMarkerSizeMode GazePositionMarkerSizeMode {
            get {
                // The default "Dynamic" is parsed by name, so it has to match a member of
                // GazePositionMarkerSizeMode exactly.
                return ((global::Draridex.GazeTracking.DataModels.GazePositionMarkerSizeMode)(this["GazePositionMarkerSizeMode"]));
            }
            set {
                this["GazePositionMarkerSizeMode"] = value;
            }
        }
        
        /// <summary>
        /// The size of the gaze position marker.
        /// </summary>
        
        [
        global::System.Configuration.DefaultSettingValueAttribute("20"), 
        global::System.Configuration.UserScopedSettingAttribute()
        ]
        public int GazePositionMarkerSize {
            // The setter does no range check, so zero or negative sizes are stored as given.
            get {
                return ((int)(this["GazePositionMarkerSize"]));
            }
            set {
                this["GazePositionMarkerSize"] = value;
            }
        }
        
        [
        global::System.Configuration.DefaultSettingValueAttribute("5"), 
        global::System.Configuration.UserScopedSettingAttribute()
        ]
        public int GazePositionMarkerSizeGrowingSpeed {
            // The default is 5, and the setter accepts any int without a bounds check.
            get {
                return ((int)(this["GazePositionMarkerSizeGrowingSpeed"]));
            }
            set {
                this["GazePositionMarkerSizeGrowingSpeed"] = value;
            }
        }
        
        /// <summary>
        /// Flag indicating whether the gaze position should be recorded and written to the user
        /// performance test report or not.
        /// </summary>
        
        [
        global::System.Configuration.UserScopedSettingAttribute(), 
        global::System.Configuration.DefaultSettingValueAttribute("true")
        ]
        public bool IsGazePositionRecordingEnabled {
            // MarshalAs U1 makes the bool travel as a single byte when it crosses into unmanaged
            // code, and it has no effect on managed callers.
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                return ((bool)(this["IsGazePositionRecordingEnabled"]));
            }
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
            set {
                this["IsGazePositionRecordingEnabled"] = value;
            }
        }

        /// <summary>
        /// Flag indicating whether the timestamp should be recorded and written to the user
        /// performance test report or not.
        /// </summary>

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        public bool IsTimestampRecordingEnabled {
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                // Like the gaze position flag, it defaults to true, so timestamps are recorded
                // unless a user turns them off.
                return ((bool)(this["IsTimestampRecordingEnabled"]));
            }
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
            set {
                this["IsTimestampRecordingEnabled"] = value;
            }
        }
        
        /// <summary>
        /// The size of the calibration marker(s).
        /// </summary>
        
        [
        global::System.Configuration.DefaultSettingValueAttribute("100"), 
        global::System.Configuration.UserScopedSettingAttribute()
        ]
        public int CalibrationMarkerSize {
            get {
                // The default of 100 comes from the attribute string, and the setter stores any
                // int unchanged.
                return ((int)(this["CalibrationMarkerSize"]));
            }
            set {
                this["CalibrationMarkerSize"] = value;
            }
        }
        
        /// <summary>
        /// The display overlay intensity level of the calibration screen. The higher the value the 
        /// darker the background appears and the better the pupil is seen on the screen.
        /// </summary>
        
        [
        global::System.Configuration.UserScopedSettingAttribute(), 
        global::System.Configuration.DefaultSettingValueAttribute("100")
        ]
        public int DisplayIntensityLevel {
            get {
                // The setter does not clamp the value, so it stores any int, including values
                // below zero.
                return ((int)(this["DisplayIntensityLevel"]));
            }
            set {
                this["DisplayIntensityLevel"] = value;
            }
        }

        /// <summary>
        /// The constructor adds nothing, so all loading and defaults depend on the base class and
        /// the attributes.
        /// </summary>
        public GazeTrackingLogicSettings() {
        }

        private void ReleaseManagedResources()
        {
            // Managed cleanup forwards here, so on the managed path the unmanaged cleanup runs as
            // well.
            ReleaseUnmanagedResources();
        }

        private void ReleaseUnmanagedResources()
        {
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool dispose)
        {
            // When dispose is true, cleanup goes through ReleaseManagedResources, which itself
            // calls ReleaseUnmanagedResources. When it is false, ReleaseUnmanagedResources is
            // called directly. This class declares no finalizer, so the false path is reached only
            // when a derived class calls it.
            if (dispose)
            {
                ReleaseManagedResources();
            }
            else
            {
                ReleaseUnmanagedResources();
            }
        }

        public void Dispose()
        {
            // Passing true marks this as an explicit call from user code rather than from a
            // finalizer.
            this.Dispose(true);
            // SuppressFinalize keeps the garbage collector from running a finalizer for this
            // object after disposal. It matters only if a base or derived class declares a
            // finalizer.
            System.GC.SuppressFinalize(this);
        }
    }
}
