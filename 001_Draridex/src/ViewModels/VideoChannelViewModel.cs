/*
 * Wraps a VideoChannel for binding: it exposes the channel's rotation state, capture formats,
 * selected format, property entries, latest image and measured frame rate. The constructor copies
 * each value once and then follows the channel's PropertyChanged. The IsRotationEnabled and
 * SelectedFormat setters write to the channel instead of the backing fields, which change only
 * when the channel reports the new value. Disposing removes the PropertyChanged handler so the
 * channel stops updating this instance.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Draridex.Framework;
using Gazelle.Clr;

namespace Draridex.ViewModels
{
    public class VideoChannelViewModel : ChannelViewModel
    {
        private bool _isDisposed;
        private bool _isRotationEnabled;
        private ObservableCollection<VideoCaptureFormat> _formats;
        private VideoCaptureFormat _selectedFormat;
        private ObservableCollection<VideoCapturePropertyEntry> _propertyEntries;
        private WriteableBitmap _image;
        private double _actualFrameRate;

        public bool IsRotationEnabled
        {
            get { return _isRotationEnabled; }
            // true maps to RotationU180 and false to None. The getter changes only after the
            // channel raises MirroringOperation.
            set { VideoChannel.MirroringOperation = value ? MirroringOperation.RotationU180 : MirroringOperation.None; }
        }
        
        public ObservableCollection<VideoCaptureFormat> Formats
        {
            get { return _formats; }
            private set { SetProperty(ref _formats, value); }
        }
        
        public VideoCaptureFormat SelectedFormat
        {
            get { return _selectedFormat; }
            // Like IsRotationEnabled, the stored value waits for the channel's SelectedFormat
            // notification.
            set { VideoChannel.SelectedFormat = value; }
        }
        
        public ObservableCollection<VideoCapturePropertyEntry> PropertyEntries
        {
            get { return _propertyEntries; }
            private set { SetProperty(ref _propertyEntries, value); }
        }
        
        public WriteableBitmap Image
        {
            get { return _image; }
            private set { SetProperty(ref _image, value); }
        }
        
        public double ActualFrameRate
        {
            get { return _actualFrameRate; }
            private set { SetProperty(ref _actualFrameRate, value); }
        }

        internal VideoChannelViewModel(VideoChannel videoChannel)
            : base(videoChannel)
        {
            _isDisposed = false;
            
            // This property must be assigned before the seeding calls below, because they read
            // from it.
            VideoChannel = videoChannel;
            
            VideoChannelOnTargetChanged(VideoChannel.Target);
            VideoChannelOnMirroringOperationChanged(VideoChannel.MirroringOperation);
            VideoChannelOnFormatsChanged(VideoChannel.Formats);
            VideoChannelOnSelectedFormatChanged(VideoChannel.SelectedFormat);
            VideoChannelOnPropertyEntriesChanged(VideoChannel.PropertyEntries);
            VideoChannelOnImageChanged(VideoChannel.Image);
            VideoChannelOnActualFrameRateChanged(VideoChannel.ActualFrameRate);
            
            // Subscribing after seeding means the handler only has to apply later changes.
            VideoChannel.PropertyChanged += VideoChannelOnPropertyChanged;
        }

        protected override void Dispose(bool isDisposing)
        {
            // The base class is disposed on every call. The _isDisposed flag ensures the handler
            // is removed only once, and only when disposing is true.
            base.Dispose(isDisposing);
            
            if (_isDisposed)
            {
                return;
            }
            
            if (isDisposing)
            {
                VideoChannel.PropertyChanged -= VideoChannelOnPropertyChanged;
            }
            
            _isDisposed = true;
        }

        private VideoChannel VideoChannel { get; }
        
        private void VideoChannelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not VideoChannel videoChannel)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(VideoChannel.Target):
                {
                    VideoChannelOnTargetChanged(videoChannel.Target);
                    break;
                }
                
                case nameof(VideoChannel.MirroringOperation):
                {
                    VideoChannelOnMirroringOperationChanged(videoChannel.MirroringOperation);
                    break;
                }
                
                case nameof(VideoChannel.Formats):
                {
                    VideoChannelOnFormatsChanged(videoChannel.Formats);
                    break;
                }
                
                case nameof(VideoChannel.SelectedFormat):
                {
                    VideoChannelOnSelectedFormatChanged(videoChannel.SelectedFormat);
                    break;
                }
                
                case nameof(VideoChannel.PropertyEntries):
                {
                    VideoChannelOnPropertyEntriesChanged(videoChannel.PropertyEntries);
                    break;
                }
                
                case nameof(VideoChannel.Image):
                {
                    VideoChannelOnImageChanged(videoChannel.Image);
                    break;
                }
                
                case nameof(VideoChannel.ActualFrameRate):
                {
                    VideoChannelOnActualFrameRateChanged(videoChannel.ActualFrameRate);
                    break;
                }
            }
        }

        private void VideoChannelOnTargetChanged(ChannelTarget target)
        {
            // Only a null target clears Image. A non-null target leaves the current image until
            // the channel reports a new Image.
            if (target is null)
            {
                Image = null;
            }
        }
        
        private void VideoChannelOnMirroringOperationChanged(MirroringOperation mirroringOperation)
        {
            // Sets the field under the public name, because the public setter writes to the
            // channel. Any operation other than RotationU180, for example None, gives false.
            SetProperty(ref _isRotationEnabled, mirroringOperation == MirroringOperation.RotationU180, nameof(IsRotationEnabled));
        }
        
        private void VideoChannelOnFormatsChanged(ObservableCollection<VideoCaptureFormat> formats)
        {
            Formats = formats;
        }

        private void VideoChannelOnSelectedFormatChanged(VideoCaptureFormat selectedFormat)
        {
            // Raises SelectedFormat without going through its setter, which would write back to
            // the channel.
            SetProperty(ref _selectedFormat, selectedFormat, nameof(SelectedFormat));
        }
        
        private void VideoChannelOnPropertyEntriesChanged(ObservableCollection<VideoCapturePropertyEntry> propertyEntries)
        {
            PropertyEntries = propertyEntries;
        }
        
        private void VideoChannelOnImageChanged(WriteableBitmap image)
        {
            Image = image;
        }
        
        private void VideoChannelOnActualFrameRateChanged(double actualFrameRate)
        {
            ActualFrameRate = actualFrameRate;
        }
    }
}
