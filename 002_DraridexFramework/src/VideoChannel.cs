/*
 * Presents one video source, either a capture device target or a file played by
 * SynchronousMediaPlayer, as a single channel with bindable format, property-entry, frame-rate and
 * image properties. OnTargetChanged keeps at most one of DeviceTarget and FileTarget set, and each
 * setter unhooks and resets the old source before reading and hooking the new one. Every source
 * frame reaches two handlers: one forwards it to FrameCaptured on the raising thread, but only
 * while Status is Run; the other marshals to the dispatcher thread and draws it into Image. Status
 * changes map onto the device's IsRunning and the player's IsPlaying.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Gazelle.Clr;

namespace Draridex.Framework
{
    public class VideoChannel : Channel
    {
        public VideoChannel(string name, bool isOptional)
            : base(ChannelType.Video, name, isOptional)
        {
            // Needs a WPF Application: Application.Current being null throws here. Source events
            // from other threads are re-posted to this dispatcher's thread before they touch
            // bindable state.
            Dispatcher = Application.Current.Dispatcher;

            // Puts the mirrored properties into the same empty state that removing a device target
            // leaves.
            DeviceTargetOnFormatsChanged(null);
            DeviceTargetOnSelectedFormatChanged(null);
            DeviceTargetOnPropertyEntriesChanged(null);
            DeviceTargetOnActualFrameRateChanged(0.0);
        }

        public event FrameCapturedEventHandler FrameCaptured;

        public VideoChannelTarget DeviceTarget
        {
            get
            {
                return _deviceTarget;
            }
            private set
            {
                VideoChannelTarget oldValue = DeviceTarget;
                // The body runs only when SetProperty reports a change, so assigning the current
                // target again does nothing.
                if (SetProperty(ref _deviceTarget, value, "DeviceTarget"))
                {
                    if (oldValue != null)
                    {
                        // The old device is stopped before its handlers are removed, then every
                        // mirrored value is reset to empty.
                        oldValue.IsRunning = false;
                        oldValue.FrameCaptured -= DeviceTargetOnFrameCaptured;
                        oldValue.FrameCaptured -= DeviceTargetOnFrameCapturedDelegate;
                        oldValue.PropertyChanged -= DeviceTargetOnPropertyChanged;

                        DeviceTargetOnActualFrameRateChanged(0.0);
                        DeviceTargetOnPropertyEntriesChanged(null);
                        DeviceTargetOnSelectedFormatChanged(null);
                        DeviceTargetOnFormatsChanged(null);
                    }

                    if (DeviceTarget != null)
                    {
                        // Current values are read before subscribing, and the forwarding handler
                        // is added before the display handler, so listeners see each frame before
                        // the UI draw is queued.
                        DeviceTargetOnFormatsChanged(DeviceTarget.Formats);
                        DeviceTargetOnSelectedFormatChanged(DeviceTarget.SelectedFormat);
                        DeviceTargetOnPropertyEntriesChanged(DeviceTarget.PropertyEntries);
                        DeviceTargetOnActualFrameRateChanged(DeviceTarget.ActualFrameRate);

                        DeviceTarget.PropertyChanged += DeviceTargetOnPropertyChanged;
                        DeviceTarget.FrameCaptured += DeviceTargetOnFrameCapturedDelegate;
                        DeviceTarget.FrameCaptured += DeviceTargetOnFrameCaptured;

                        // The new device takes the channel's current mirroring and status, so
                        // swapping devices during Preview or Run starts the new one at once.
                        UpdateDeviceTargetMirroringOperation(DeviceTarget, MirroringOperation);
                        UpdateDeviceTargetStatus(DeviceTarget, Status);
                    }
                }
            }
        }

        public VideoFileChannelTarget FileTarget
        {
            get
            {
                return _fileTarget;
            }
            private set
            {
                VideoFileChannelTarget oldValue = FileTarget;
                if (SetProperty(ref _fileTarget, value, "FileTarget"))
                {
                    // The old player is stopped, closed and disposed. Clearing MediaPlayer then
                    // unhooks its events through that property's setter.
                    if (oldValue != null)
                    {
                        MediaPlayer.IsPlaying = false;
                        MediaPlayer.IsOpened = false;
                        MediaPlayer.Dispose();
                        MediaPlayer = null;
                    }

                    if (FileTarget != null)
                    {
                        // A fresh player is created for each new file target. Its setter opens
                        // InputFileName and applies the current status.
                        MediaPlayer = new SynchronousMediaPlayer();
                    }
                }
            }
        }

        public MirroringOperation MirroringOperation
        {
            get
            {
                return _mirroringOperation;
            }
            set
            {
                // Only a device target receives the mirroring setting. File playback ignores it.
                if (SetProperty(ref _mirroringOperation, value, "MirroringOperation"))
                {
                    UpdateDeviceTargetMirroringOperation(DeviceTarget, MirroringOperation);
                }
            }
        }

        public ObservableCollection<VideoCaptureFormat> Formats
        {
            get
            {
                return _formats;
            }
            private set
            {
                SetProperty(ref _formats, value, "Formats");
            }
        }

        public VideoCaptureFormat SelectedFormat
        {
            get
            {
                return _selectedFormat;
            }
            set
            {
                // The value goes to the device only. _selectedFormat changes when the device
                // raises SelectedFormat back. With no device target the assignment is ignored.
                if (DeviceTarget != null)
                {
                    DeviceTarget.SelectedFormat = value;
                }
            }
        }

        public ObservableCollection<VideoCapturePropertyEntry> PropertyEntries
        {
            get
            {
                return _propertyEntries;
            }
            private set
            {
                SetProperty(ref _propertyEntries, value, "PropertyEntries");
            }
        }

        public WriteableBitmap Image
        {
            get
            {
                return _image;
            }
            private set
            {
                SetProperty(ref _image, value, "Image");
            }
        }

        public double ActualFrameRate
        {
            get
            {
                return _actualFrameRate;
            }
            private set
            {
                SetProperty(ref _actualFrameRate, value, "ActualFrameRate");
            }
        }

        public override bool IsTargetSupported(ChannelTarget target)
        {
            // Accepts anything the base accepts, plus both kinds of video target.
            bool result = base.IsTargetSupported(target);
            if (!result)
            {
                result = target is VideoFileChannelTarget;
            }
            if (!result)
            {
                result = target is VideoChannelTarget;
            }

            return result;
        }

        protected override void OnStatusChanged(LogicStatus oldStatus, LogicStatus newStatus)
        {
            // Both helpers ignore a null source, so only the active source reacts.
            UpdateDeviceTargetStatus(DeviceTarget, newStatus);
            UpdateMediaPlayerStatus(MediaPlayer, newStatus);
        }

        protected override void OnTargetChanged(ChannelTarget oldTarget, ChannelTarget newTarget)
        {
            VideoChannelTarget deviceChannelTarget = newTarget as VideoChannelTarget;
            if (deviceChannelTarget != null)
            {
                // The other source is cleared first so two sources are never hooked at once.
                FileTarget = null;
                DeviceTarget = deviceChannelTarget;
            }
            else
            {
                VideoFileChannelTarget fileChannelTarget = newTarget as VideoFileChannelTarget;
                if (fileChannelTarget != null)
                {
                    DeviceTarget = null;
                    FileTarget = fileChannelTarget;

                    // The FileTarget setter has just created a player, or kept the existing one,
                    // so MediaPlayer is not null here. A missing file leaves the player closed,
                    // and the picture is blanked.
                    if (!MediaPlayer.IsOpened)
                    {
                        // Clearing through BeginInvoke queues behind frame updates already posted,
                        // so a late frame cannot redraw after the clear.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Image = null;
                        }));
                    }
                }
                else
                {
                    // A null or unknown target releases both sources.
                    DeviceTarget = null;
                    FileTarget = null;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Image = null;
                    }));
                }
            }
        }

        protected override void OnInputFileNameChanged(string oldInputFileName, string newInputFileName)
        {
            // With a device target there is no player. The two helpers after this block then do
            // nothing.
            if (MediaPlayer != null)
            {
                if (File.Exists(newInputFileName))
                {
                    // An existing file is opened. A missing one closes the player with an empty
                    // name, so nothing plays.
                    MediaPlayer.FileName = newInputFileName;
                    MediaPlayer.IsOpened = true;
                }
                else
                {
                    MediaPlayer.IsOpened = false;
                    MediaPlayer.FileName = string.Empty;
                }
            }

            // Resyncs SelectedFormat and the playing state with the newly opened file, or with the
            // closed player.
            UpdateMediaPlayerFrameFormat(MediaPlayer);
            UpdateMediaPlayerStatus(MediaPlayer, Status);
        }

        private Dispatcher Dispatcher
        {
            get;
            set;
        }

        private SynchronousMediaPlayer MediaPlayer
        {
            get
            {
                return _mediaPlayer;
            }
            set
            {
                SynchronousMediaPlayer oldValue = MediaPlayer;
                if (SetProperty(ref _mediaPlayer, value, "MediaPlayer"))
                {
                    if (oldValue != null)
                    {
                        // The old player's reported rate is replaced by 0 before the new one is
                        // hooked.
                        oldValue.FrameArrived -= MediaPlayerOnFrameArrived;
                        oldValue.FrameArrived -= MediaPlayerOnFrameArrivedDelegate;
                        oldValue.PropertyChanged -= MediaPlayerOnPropertyChanged;

                        MediaPlayerOnActualFrameRateChanged(0.0);
                    }

                    if (MediaPlayer != null)
                    {
                        // The file is opened before handlers are attached, mirroring the
                        // InputFileName rule in OnInputFileNameChanged.
                        if (File.Exists(InputFileName))
                        {
                            MediaPlayer.FileName = InputFileName;
                            MediaPlayer.IsOpened = true;
                        }
                        else
                        {
                            MediaPlayer.IsOpened = false;
                            MediaPlayer.FileName = string.Empty;
                        }

                        MediaPlayerOnActualFrameRateChanged(MediaPlayer.ActualFrameRate);

                        MediaPlayer.PropertyChanged += MediaPlayerOnPropertyChanged;
                        MediaPlayer.FrameArrived += MediaPlayerOnFrameArrivedDelegate;
                        MediaPlayer.FrameArrived += MediaPlayerOnFrameArrived;
                    }

                    // Runs after the swap, so a new player starts at once if Status is Preview or
                    // Run. With a null player both calls do nothing.
                    UpdateMediaPlayerFrameFormat(MediaPlayer);
                    UpdateMediaPlayerStatus(MediaPlayer, Status);
                }
            }
        }

        private void DeviceTargetOnPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Off the dispatcher thread, the handler re-posts itself with the same arguments.
            // Values are read from the target when the posted call runs, not when the event fired.
            if (Equals(Dispatcher.Thread, System.Threading.Thread.CurrentThread))
            {
                VideoChannelTarget deviceTarget = sender as VideoChannelTarget;
                if (deviceTarget != null)
                {
                    String propertyName = e.PropertyName;
                    if (propertyName == "Formats")
                    {
                        DeviceTargetOnFormatsChanged(deviceTarget.Formats);
                    }
                    else if (propertyName == "SelectedFormat")
                    {
                        DeviceTargetOnSelectedFormatChanged(deviceTarget.SelectedFormat);
                    }
                    else if (propertyName == "PropertyEntries")
                    {
                        DeviceTargetOnPropertyEntriesChanged(deviceTarget.PropertyEntries);
                    }
                    else if (propertyName == "ActualFrameRate")
                    {
                        DeviceTargetOnActualFrameRateChanged(deviceTarget.ActualFrameRate);
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(DeviceTargetOnPropertyChanged), sender, e);
            }
        }

        private void DeviceTargetOnFormatsChanged(ObservableCollection<VideoCaptureFormat> formats)
        {
            Formats = formats;
        }

        private void DeviceTargetOnSelectedFormatChanged(VideoCaptureFormat selectedFormat)
        {
            // A changed format blanks the image at its frame size, for example 1280x720. A null
            // format falls back to 640x480.
            if (SetProperty(ref _selectedFormat, selectedFormat, "SelectedFormat"))
            {
                if (SelectedFormat != null)
                {
                    UpdateImage(SelectedFormat.FrameSize, 0, null);
                }
                else
                {
                    UpdateImage(new Size(640, 480), 0, null);
                }
            }
        }

        private void DeviceTargetOnPropertyEntriesChanged(ObservableCollection<VideoCapturePropertyEntry> propertyEntries)
        {
            PropertyEntries = propertyEntries;
        }

        private void DeviceTargetOnActualFrameRateChanged(double actualFrameRate)
        {
            ActualFrameRate = actualFrameRate;
        }

        private void DeviceTargetOnFrameCapturedDelegate(Object sender, FrameCapturedEventArgs e)
        {
            // Runs on whichever thread the device target raised the event. In Preview, frames are
            // only drawn, never passed to listeners.
            if (Status == LogicStatus.Run)
            {
                FrameCaptured?.Invoke(this, e);
            }
        }

        private void DeviceTargetOnFrameCaptured(Object sender, FrameCapturedEventArgs e)
        {
            // WriteableBitmap may only be touched on its dispatcher's thread, so frames from
            // elsewhere are re-posted before drawing.
            if (Equals(Dispatcher.Thread, System.Threading.Thread.CurrentThread))
            {
                // After a target swap, frames already queued still draw. The check only excludes
                // senders of other types.
                if (sender is VideoChannelTarget)
                {
                    UpdateImage(e.FrameSize, e.FrameStride, e.FrameData);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new FrameCapturedEventHandler(DeviceTargetOnFrameCaptured), sender, e);
            }
        }

        private void UpdateDeviceTargetMirroringOperation(VideoChannelTarget deviceTarget, MirroringOperation mirroringOperation)
        {
            if (deviceTarget != null)
            {
                deviceTarget.MirroringOperation = mirroringOperation;
            }
        }

        private void UpdateDeviceTargetStatus(VideoChannelTarget deviceTarget, LogicStatus status)
        {
            if (deviceTarget != null)
            {
                switch (status)
                {
                    // Preview and Run both keep the device capturing. They differ only in whether
                    // frames are forwarded.
                    case LogicStatus.Stop:
                        deviceTarget.IsRunning = false;
                        break;
                    case LogicStatus.Preview:
                        deviceTarget.IsRunning = true;
                        break;
                    case LogicStatus.Run:
                        deviceTarget.IsRunning = true;
                        break;
                    default:
                        break;
                }
            }
        }

        private void MediaPlayerOnPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            SynchronousMediaPlayer mediaPlayer = sender as SynchronousMediaPlayer;
            if (mediaPlayer != null)
            {
                String propertyName = e.PropertyName;
                // Loops playback: on reaching the end, the player rewinds to 0 and plays again.
                // This handler runs on the player's thread without marshalling.
                if (propertyName == "IsEndOfFile")
                {
                    if (mediaPlayer.IsEndOfFile)
                    {
                        mediaPlayer.Position = 0;
                        mediaPlayer.IsPlaying = true;
                    }
                }
                else if (propertyName == "ActualFrameRate")
                {
                    MediaPlayerOnActualFrameRateChanged(MediaPlayer.ActualFrameRate);
                }
            }
        }

        private void MediaPlayerOnActualFrameRateChanged(double actualFrameRate)
        {
            ActualFrameRate = actualFrameRate;
        }

        private void MediaPlayerOnFrameArrivedDelegate(Object sender, FrameCapturedEventArgs e)
        {
            // Same Run-only gate as the device path, so file frames also reach listeners only
            // while running.
            if (Status == LogicStatus.Run)
            {
                FrameCaptured?.Invoke(this, e);
            }
        }

        private void MediaPlayerOnFrameArrived(Object sender, FrameCapturedEventArgs e)
        {
            if (Equals(Dispatcher.Thread, System.Threading.Thread.CurrentThread))
            {
                if (sender is SynchronousMediaPlayer)
                {
                    UpdateImage(e.FrameSize, e.FrameStride, e.FrameData);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new FrameCapturedEventHandler(MediaPlayerOnFrameArrived), sender, e);
            }
        }

        private void UpdateMediaPlayerFrameFormat(SynchronousMediaPlayer mediaPlayer)
        {
            if (mediaPlayer != null)
            {
                if (mediaPlayer.IsOpened)
                {
                    // The player has no format list, so a format is built from its frame width,
                    // height and rate under a fixed codec label. The field is written directly, so
                    // Image is not resized here; it resizes when the next frame arrives.
                    SetProperty(ref _selectedFormat, new VideoCaptureFormat("H.264", new Size(mediaPlayer.FrameWidth, mediaPlayer.FrameHeight), mediaPlayer.FrameRate), "SelectedFormat");
                }
                else
                {
                    SetProperty(ref _selectedFormat, null, "SelectedFormat");
                }
            }
        }

        private void UpdateMediaPlayerStatus(SynchronousMediaPlayer mediaPlayer, LogicStatus status)
        {
            // A closed player, from a missing file, is left untouched whatever the status.
            if (mediaPlayer != null && mediaPlayer.IsOpened)
            {
                switch (status)
                {
                    case LogicStatus.Stop:
                        mediaPlayer.IsPlaying = false;
                        break;
                    case LogicStatus.Preview:
                        mediaPlayer.IsPlaying = true;
                        break;
                    case LogicStatus.Run:
                        // Run rewinds to 0 so each run starts at the file's beginning. Preview
                        // resumes where playback stopped, and Stop pauses without rewinding.
                        mediaPlayer.Position = 0;
                        mediaPlayer.IsPlaying = true;
                        break;
                    default:
                        break;
                }
            }
        }

        private void UpdateImage(Size imageSize, Int32 imageStride, Byte[] imageData)
        {
            // The current bitmap is reused when its pixel size matches, which avoids allocating
            // one per frame. Any size change allocates a new Bgr32 bitmap.
            WriteableBitmap image = Image;
            if (image != null)
            {
                if (image.PixelWidth != imageSize.Width || image.PixelHeight != imageSize.Height)
                {
                    image = null;
                }
            }

            if (image == null)
            {
                image = new WriteableBitmap((Int32)imageSize.Width, (Int32)imageSize.Height, 1.0, 1.0, PixelFormats.Bgr32, null);
            }

            if (imageData != null)
            {
                // Bgr32 uses 4 bytes per pixel. A 640x480 frame needs a stride of at least 2560
                // and at least 2560*480 = 1,228,800 bytes, or WritePixels throws. With null data
                // the bitmap stays blank.
                image.WritePixels(new Int32Rect(0, 0, (Int32)imageSize.Width, (Int32)imageSize.Height), imageData, imageStride, 0);
            }

            Image = image;
        }

        private VideoChannelTarget _deviceTarget;
        private VideoFileChannelTarget _fileTarget;
        private SynchronousMediaPlayer _mediaPlayer;
        private MirroringOperation _mirroringOperation;
        private ObservableCollection<VideoCaptureFormat> _formats;
        /// <summary>
        /// Set by both paths: device SelectedFormat events and the player's synthesized format.
        /// </summary>
        private VideoCaptureFormat _selectedFormat;
        private ObservableCollection<VideoCapturePropertyEntry> _propertyEntries;
        private WriteableBitmap _image;
        private double _actualFrameRate;
    }
}
