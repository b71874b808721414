/*
 * Mirrors an audio channel's channel count, sampling rate and input level into view model
 * properties, each set through SetProperty. The constructor copies the current values, then
 * subscribes to the channel's PropertyChanged, whose handler sends each named change to its
 * setter. Dispose removes that subscription.
 */
using System;
using Framework = Draridex.Framework;

namespace Draridex.ViewModels
{
    public class AudioChannelViewModel: ChannelViewModel
    {
        /// <summary>
        /// Set once Dispose has run, so a later call skips the unsubscribe step.
        /// </summary>
        private bool _isDisposed;
        private int _channelCount;
        private int _samplingRate;
        private Framework.Range _inputLevel;

        public int ChannelCount 
        { 
            get => _channelCount;
            private set => SetProperty(ref _channelCount, value);
        }

        public int SamplingRate
        { 
            get => _samplingRate;
            private set => SetProperty(ref _samplingRate, value);
        }

        public Framework.Range InputLevel 
        { 
            get => _inputLevel;
            private set => SetProperty(ref _inputLevel, value);
        }

        internal AudioChannelViewModel(Framework.AudioChannel audioChannel)
            : base(audioChannel)
        {
            _isDisposed = false;
            AudioChannel = audioChannel;
            // The current values are copied first because PropertyChanged only reports later
            // changes; without this the properties keep their default values until the channel
            // next changes.
            AudioChannelOnChannelCountChanged(AudioChannel.ChannelCount);
            AudioChannelOnSamplingRateChanged(AudioChannel.SamplingRate);
            AudioChannelOnInputLevelChanged(AudioChannel.InputLevel);
            // From here the channel holds a reference to this handler until Dispose removes it.
            AudioChannel.PropertyChanged += AudioChannelOnPropertyChanged;
        }

        protected override void Dispose(Boolean isDisposing)
        {
            // The base runs on every call, before the guard, even when this level was already
            // disposed.
            base.Dispose(isDisposing);
            if(_isDisposed) { return; }
            // When isDisposing is false the channel is left alone and only the flag is set.
            if(isDisposing)
            {
                AudioChannel.PropertyChanged -= AudioChannelOnPropertyChanged;
            }
            _isDisposed = true;
        }

        private Framework.AudioChannel AudioChannel { get; }

        private void AudioChannelOnPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Values are read from the sender, not from the stored channel; other senders and
            // unlisted property names are ignored.
            if(sender is Framework.AudioChannel channel)
            {
                switch(e.PropertyName)
                {
                    case nameof(Framework.AudioChannel.ChannelCount): AudioChannelOnChannelCountChanged(channel.ChannelCount); break;
                    case nameof(Framework.AudioChannel.SamplingRate): AudioChannelOnSamplingRateChanged(channel.SamplingRate); break;
                    case nameof(Framework.AudioChannel.InputLevel): AudioChannelOnInputLevelChanged(channel.InputLevel); break;
                }
            }
        }

        private void AudioChannelOnChannelCountChanged(Int32 channelCount)
        {
            ChannelCount = channelCount;
        }

        private void AudioChannelOnSamplingRateChanged(Int32 samplingRate)
        {
            SamplingRate = samplingRate;
        }

        private void AudioChannelOnInputLevelChanged(Framework.Range inputLevel)
        {
            InputLevel = inputLevel;
        }
    }
}
