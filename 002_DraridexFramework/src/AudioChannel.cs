/*
 * Feeds audio into a channel from one of two sources: a capture device wrapped in
 * AudioChannelTarget, or a MediaPlayer that plays the channel's InputFileName when an
 * AudioFileChannelTarget is chosen. OnTargetChanged clears the other source before setting the
 * chosen one, so the two are never active together. The DeviceTarget and MediaPlayer setters
 * attach or detach event handlers and copy the channel count and sampling rate into this channel's
 * properties. Each sample block goes two ways: it is re-raised as SampleDataReceived only while
 * Status is Run, and it updates the InputLevel peak meter on the dispatcher thread in every
 * status. Status changes start or stop whichever source is active.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;

using Gazelle.Clr;

namespace Draridex.Framework
{
  public class AudioChannel : Channel
  {
    private AudioChannelTarget _deviceTarget;

    private AudioFileChannelTarget _fileTarget;

    private MediaPlayer _mediaPlayer;

    private int _channelCount;

    private int _samplingRate;

    /// <summary>
    /// Decaying peak range of recent samples; it is written only on the dispatcher thread.
    /// </summary>
    private Range _inputLevel;

    /// <summary>
    /// Raised on whatever thread delivered the samples, without marshalling, and only while Status
    /// is Run; the sender is this channel.
    /// </summary>
    public event AudioSampleDataEventHandler SampleDataReceived;

    public AudioChannelTarget DeviceTarget
    {
      get => _deviceTarget;
      private set
      {
        // The old target is kept so it can be stopped and detached after SetProperty; nothing
        // below runs when the same target is assigned again.
        var oldValue = DeviceTarget;
        if (SetProperty(ref _deviceTarget, value, nameof(DeviceTarget)))
        {
          if (oldValue != null)
          {
            // The old device is stopped but not disposed, and ChannelCount and SamplingRate drop
            // to 0 until the new source reports its own.
            oldValue.IsRunning = false;
            oldValue.SampleDataReceived -= DeviceTargetOnSampleDataReceived;
            oldValue.SampleDataReceived -= DeviceTargetOnSampleDataReceivedDelegate;
            oldValue.PropertyChanged -= DeviceTargetOnPropertyChanged;
            DeviceTargetOnSamplingRateChanged(0);
            DeviceTargetOnChannelCountChanged(0);
          }

          if (DeviceTarget != null)
          {
            // Counts are copied before subscribing, and IsRunning is then set from the current
            // Status, so a device chosen while in Preview or Run starts at once.
            DeviceTargetOnChannelCountChanged(DeviceTarget.ChannelCount);
            DeviceTargetOnSamplingRateChanged(DeviceTarget.SamplingRate);
            DeviceTarget.PropertyChanged += DeviceTargetOnPropertyChanged;
            // The forwarding handler is attached before the level handler, so consumers see each
            // block before the meter updates; above they are removed in reverse order.
            DeviceTarget.SampleDataReceived += DeviceTargetOnSampleDataReceivedDelegate;
            DeviceTarget.SampleDataReceived += DeviceTargetOnSampleDataReceived;
            UpdateDeviceTargetStatus(DeviceTarget, Status);
          }
        }
      }
    }

    public AudioFileChannelTarget FileTarget
    {
      get => _fileTarget;
      private set
      {
        var oldValue = FileTarget;
        if (SetProperty(ref _fileTarget, value, nameof(FileTarget)))
        {
          if (oldValue != null)
          {
            // Leaving a file target stops, closes and disposes the player; setting MediaPlayer to
            // null then detaches its handlers and zeroes the counts in the MediaPlayer setter.
            MediaPlayer.IsPlaying = false;
            MediaPlayer.IsOpened = false;
            MediaPlayer.Dispose();
            MediaPlayer = null;
          }

          if (FileTarget != null)
          {
            // A fresh player is created for each file target, and its setter opens InputFileName
            // if that file exists.
            MediaPlayer = new MediaPlayer();
          }
        }
      }
    }

    /// <summary>
    /// Empty lists make IsTargetSupported accept any device format; nothing in this class adds to
    /// them.
    /// </summary>
    public ObservableCollection<int> SupportedChannelCounts { get; }

    public ObservableCollection<int> SupportedSamplingRates { get; }

    /// <summary>
    /// Shared by both sources: whichever of the device or the player is active writes it, and 0
    /// means no source.
    /// </summary>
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

    public Range InputLevel
    {
      get => _inputLevel;
      private set => SetProperty(ref _inputLevel, value);
    }

    /// <summary>
    /// Application.Current must exist when a channel is built, since its dispatcher is captured
    /// here for all InputLevel updates.
    /// </summary>
    public AudioChannel(string name, bool isOptional) : base(ChannelType.Audio, name, isOptional)
    {
      Dispatcher = Application.Current.Dispatcher;
      SupportedChannelCounts = new ObservableCollection<int>();
      SupportedSamplingRates = new ObservableCollection<int>();
      DeviceTargetOnChannelCountChanged(0);
      DeviceTargetOnSamplingRateChanged(0);
    }

    /// <summary>
    /// Accepts None on optional channels through the base rule, any file target, and a device
    /// target whose format is listed. Example: with counts {1, 2} and rates {44100, 48000}, a
    /// 2-channel device at 48000 passes and one at 22050 fails. If either list is empty, every
    /// device target passes.
    /// </summary>
    public override bool IsTargetSupported(ChannelTarget target)
    {
      var result = base.IsTargetSupported(target);
      if (!result)
      {
        result = target is AudioFileChannelTarget;
      }

      if (!result)
      {
        if (target is AudioChannelTarget audioChannelTarget)
        {
          if (0 < SupportedChannelCounts.Count && 0 < SupportedSamplingRates.Count)
          {
            foreach (var supportedChannelCount in SupportedChannelCounts)
            {
              if (supportedChannelCount == audioChannelTarget.ChannelCount)
              {
                foreach (var supportedSamplingRate in SupportedSamplingRates)
                {
                  if (supportedSamplingRate == audioChannelTarget.SamplingRate)
                  {
                    result = true;
                    break;
                  }
                }

                if (result)
                {
                  break;
                }
              }
            }
          }
          else
          {
            result = true;
          }
        }
      }

      return result;
    }

    protected override void OnStatusChanged(LogicStatus oldStatus, LogicStatus newStatus)
    {
      // Both sources are updated; whichever one is null is skipped.
      UpdateDeviceTargetStatus(DeviceTarget, newStatus);
      UpdateMediaPlayerStatus(MediaPlayer, newStatus);
    }

    protected override void OnTargetChanged(ChannelTarget oldTarget, ChannelTarget newTarget)
    {
      if (newTarget is AudioChannelTarget audioChannelTarget)
      {
        // FileTarget is cleared first, so the player is disposed before the device starts.
        FileTarget = null;
        DeviceTarget = audioChannelTarget;
      }
      else if (newTarget is AudioFileChannelTarget audioFileChannelTarget)
      {
        // The device is stopped before the player is created, so both never run together.
        DeviceTarget = null;
        FileTarget = audioFileChannelTarget;

        // If the file could not be opened, no samples will arrive to move the meter, so it is
        // reset to zero, queued on the dispatcher like every other InputLevel write.
        if (!MediaPlayer.IsOpened)
        {
          Dispatcher.BeginInvoke(new Action(() =>
          {
            InputLevel = new Range {Minimum = 0, Maximum = 0};
          }));
        }
      }
      else
      {
        // For None or null, both sources are released and the meter is cleared.
        DeviceTarget = null;
        FileTarget = null;
        Dispatcher.BeginInvoke(new Action(() =>
        {
          InputLevel = new Range {Minimum = 0, Maximum = 0};
        }));
      }
    }

    protected override void OnInputFileNameChanged(string oldInputFileName, string newInputFileName)
    {
      // Only a file target has a player; with a device target, the file name is stored but not
      // used here.
      if (MediaPlayer != null)
      {
        if (File.Exists(newInputFileName))
        {
          MediaPlayer.FileName = newInputFileName;
          MediaPlayer.IsOpened = true;
        }
        else
        {
          MediaPlayer.IsOpened = false;
          MediaPlayer.FileName = "";
        }

        // Status is re-applied so a newly opened file starts playing in Preview or Run;
        // UpdateMediaPlayerStatus skips a closed player.
        UpdateMediaPlayerStatus(MediaPlayer, Status);
      }
    }

    private Dispatcher Dispatcher { get; }

    private MediaPlayer MediaPlayer
    {
      get => _mediaPlayer;
      set
      {
        var oldValue = MediaPlayer;
        if (SetProperty(ref _mediaPlayer, value, nameof(MediaPlayer)))
        {
          if (oldValue != null)
          {
            oldValue.SampleDataArrived -= MediaPlayerOnSampleDataArrived;
            oldValue.SampleDataArrived -= MediaPlayerOnSampleDataArrivedDelegate;
            oldValue.PropertyChanged -= MediaPlayerOnPropertyChanged;
            MediaPlayerOnAudioSamplingRateChanged(0);
            MediaPlayerOnAudioChannelCountChanged(0);
          }

          if (MediaPlayer != null)
          {
            // The file is opened before handlers are attached, so the counts are read explicitly
            // just below rather than through PropertyChanged.
            if (File.Exists(InputFileName))
            {
              MediaPlayer.FileName = InputFileName;
              MediaPlayer.IsOpened = true;
            }
            else
            {
              MediaPlayer.IsOpened = false;
              MediaPlayer.FileName = "";
            }

            MediaPlayerOnAudioChannelCountChanged(MediaPlayer.AudioChannelCount);
            MediaPlayerOnAudioSamplingRateChanged(MediaPlayer.AudioSamplingRate);
            MediaPlayer.PropertyChanged += MediaPlayerOnPropertyChanged;
            MediaPlayer.SampleDataArrived += MediaPlayerOnSampleDataArrivedDelegate;
            MediaPlayer.SampleDataArrived += MediaPlayerOnSampleDataArrived;
            UpdateMediaPlayerStatus(MediaPlayer, Status);
          }
        }
      }
    }

    private void DeviceTargetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender is AudioChannelTarget audioChannelTarget)
      {
        switch (e.PropertyName)
        {
          case nameof(AudioChannelTarget.ChannelCount):
            DeviceTargetOnChannelCountChanged(audioChannelTarget.ChannelCount);
            break;
          case nameof(AudioChannelTarget.SamplingRate):
            DeviceTargetOnSamplingRateChanged(audioChannelTarget.SamplingRate);
            break;
          default:
            break;
        }
      }
    }

    private void DeviceTargetOnChannelCountChanged(int channelCount)
    {
      ChannelCount = channelCount;
    }

    private void DeviceTargetOnSamplingRateChanged(int samplingRate)
    {
      SamplingRate = samplingRate;
    }

    private void DeviceTargetOnSampleDataReceivedDelegate(object sender, AudioSampleDataEventArgs e)
    {
      if (Status == LogicStatus.Run)
      {
        SampleDataReceived?.Invoke(this, e);
      }
    }

    /// <summary>
    /// Runs in every status. A call from another thread re-posts this same method to the
    /// dispatcher, so InputLevel is only written on the UI thread, and the second pass takes the
    /// first branch.
    /// </summary>
    private void DeviceTargetOnSampleDataReceived(object sender, AudioSampleDataEventArgs e)
    {
      if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
      {
        if (sender is AudioChannelTarget)
        {
          var inputLevel = new Range();
          foreach (var sample in e.Samples)
          {
            inputLevel.Minimum = Math.Min(inputLevel.Minimum, sample);
            inputLevel.Maximum = Math.Max(inputLevel.Maximum, sample);
          }

          // This is a peak hold with decay: the old peaks shrink by 5% per block unless the new
          // block exceeds them. Example: a previous Maximum of 0.8 and a block maximum of 0.5 give
          // max(0.5, 0.76) = 0.76.
          inputLevel.Minimum = Math.Min(inputLevel.Minimum, 0.95 * InputLevel.Minimum);
          inputLevel.Maximum = Math.Max(inputLevel.Maximum, 0.95 * InputLevel.Maximum);
          InputLevel = inputLevel;
        }
      }
      else
      {
        Dispatcher.BeginInvoke(new AudioSampleDataEventHandler(DeviceTargetOnSampleDataReceived), sender, e);
      }
    }

    private void
      UpdateDeviceTargetStatus(AudioChannelTarget actualTarget, LogicStatus status)
    {
      if (actualTarget != null)
      {
        switch (status)
        {
          // Preview and Run both capture; only the forwarding handlers tell them apart by checking
          // for Run. Any other status value leaves the device as it is.
          case LogicStatus.Stop:
            actualTarget.IsRunning = false;
            break;
          case LogicStatus.Preview:
            actualTarget.IsRunning = true;
            break;
          case LogicStatus.Run:
            actualTarget.IsRunning = true;
            break;
        }
      }
    }

    private void MediaPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender is MediaPlayer mediaPlayer)
      {
        switch (e.PropertyName)
        {
          case nameof(Gazelle.Clr.MediaPlayer.AudioChannelCount):
            MediaPlayerOnAudioChannelCountChanged(mediaPlayer.AudioChannelCount);
            break;
          case nameof(Gazelle.Clr.MediaPlayer.AudioSamplingRate):
            MediaPlayerOnAudioSamplingRateChanged(mediaPlayer.AudioSamplingRate);
            break;
          // Reaching the end of the file rewinds to 0 and plays again, so a file input loops.
          case nameof(Gazelle.Clr.MediaPlayer.IsEndOfFile):
            if (mediaPlayer.IsEndOfFile)
            {
              mediaPlayer.Position = 0;
              mediaPlayer.IsPlaying = true;
            }

            break;
          default:
            break;
        }
      }
    }

    private void MediaPlayerOnAudioChannelCountChanged(int audioChannelCount)
    {
      ChannelCount = audioChannelCount;
    }

    private void MediaPlayerOnAudioSamplingRateChanged(int audioSamplingRate)
    {
      SamplingRate = audioSamplingRate;
    }

    private void MediaPlayerOnSampleDataArrivedDelegate(object sender, AudioSampleDataEventArgs e)
    {
      if (Status == LogicStatus.Run)
      {
        SampleDataReceived?.Invoke(this, e);
      }
    }

    /// <summary>
    /// Uses the same dispatcher hop and decaying peak as DeviceTargetOnSampleDataReceived, for
    /// blocks from the player.
    /// </summary>
    private void MediaPlayerOnSampleDataArrived(object sender, AudioSampleDataEventArgs e)
    {
      if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
      {
        if (sender is Gazelle.Clr.MediaPlayer)
        {
          var inputLevel = new Range();
          foreach (var sample in e.Samples)
          {
            inputLevel.Minimum = Math.Min(inputLevel.Minimum, sample);
            inputLevel.Maximum = Math.Max(inputLevel.Maximum, sample);
          }

          inputLevel.Minimum = Math.Min(inputLevel.Minimum, 0.95 * InputLevel.Minimum);
          inputLevel.Maximum = Math.Max(inputLevel.Maximum, 0.95 * InputLevel.Maximum);
          InputLevel = inputLevel;
        }
      }
      else
      {
        Dispatcher.BeginInvoke(new AudioSampleDataEventHandler(MediaPlayerOnSampleDataArrived), sender, e);
      }
    }

    private void UpdateMediaPlayerStatus(MediaPlayer mediaPlayer, LogicStatus status)
    {
      // A closed player, such as one whose file is missing, is never told to play.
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
            mediaPlayer.IsPlaying = true;
            break;
        }
      }
    }
  }
}
