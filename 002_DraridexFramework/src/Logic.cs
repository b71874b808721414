/*
 * Holds a set of channels and keeps IsReady current: it watches each channel's Target and
 * InputFileName and re-evaluates readiness on every change. A device target may be used by only
 * one channel, so selecting it clears the same target on any other channel, while None and file
 * targets may be shared. Setting Status pushes it to every channel, which starts or stops their
 * sources. Loading and saving settings are left to subclasses.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;

using Gazette.ComponentModel;

namespace Draridex.Framework
{
  public abstract class Logic : BindableBase
  {
    private bool _isReady;

    private LogicStatus _status;

    private Uri _currentPage;

    public abstract void LoadSettings();

    public abstract void SaveSettings();

    public string Name { get; }

    public string Description { get; }

    public BitmapImage Thumbnail { get; }

    public ObservableCollection<Channel> Channels { get; }

    public bool IsReady
    {
      get => _isReady;
      private set => SetProperty(ref _isReady, value);
    }

    public LogicStatus Status
    {
      get => _status;
      set
      {
        if (SetProperty(ref _status, value))
        {
          OnStatusChanged();
        }
      }
    }

    public Uri CurrentPage
    {
      get => _currentPage;
      set => SetProperty(ref _currentPage, value);
    }

    protected Logic(string name, string description, BitmapImage thumbnail)
    {
      Name = name;
      Description = description;
      Thumbnail = thumbnail;
      Channels = new ObservableCollection<Channel>();
      // Subscribed before any channel is added, so every added channel is attached and checked.
      Channels.CollectionChanged += ChannelsOnCollectionChanged;
    }

    /// <summary>
    /// An override that skips the base call leaves channel statuses unchanged.
    /// </summary>
    protected virtual void OnStatusChanged()
    {
      foreach (var channel in Channels)
      {
        channel.Status = Status;
      }
    }

    private void ChannelsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (sender is ObservableCollection<Channel>)
      {
        switch (e.Action)
        {
          case NotifyCollectionChangedAction.Add:
            foreach (Channel channel in e.NewItems)
            {
              // A new channel may already share a device target, so the uniqueness rule and
              // readiness are applied before listening to it.
              ChannelOnTargetChanged(channel);
              ChannelOnInputFileNameChanged(channel.InputFileName);
              channel.PropertyChanged += ChannelOnPropertyChanged;
            }

            UpdateIsReady();
            break;
          case NotifyCollectionChangedAction.Move:
            break;
          case NotifyCollectionChangedAction.Remove:
            foreach (Channel channel in e.OldItems)
            {
              channel.PropertyChanged -= ChannelOnPropertyChanged;
            }

            UpdateIsReady();
            break;
          case NotifyCollectionChangedAction.Replace:
            foreach (Channel channel in e.OldItems)
            {
              channel.PropertyChanged -= ChannelOnPropertyChanged;
            }

            foreach (Channel channel in e.NewItems)
            {
              ChannelOnTargetChanged(channel);
              ChannelOnInputFileNameChanged(channel.InputFileName);
              channel.PropertyChanged += ChannelOnPropertyChanged;
            }

            UpdateIsReady();
            break;
          default:
            // Reset reports no old items, so cleared channels are detached at their next change,
            // in ChannelOnPropertyChanged.
            if (e.OldItems != null)
            {
              foreach (Channel channel in e.OldItems)
              {
                channel.PropertyChanged -= ChannelOnPropertyChanged;
              }
            }

            UpdateIsReady();
            break;
        }
      }
    }

    private void ChannelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender is Channel channel)
      {
        if (!Channels.Contains(channel))
        {
          channel.PropertyChanged -= ChannelOnPropertyChanged;
          return;
        }

        switch (e.PropertyName)
        {
          case nameof(Channel.Target):
            ChannelOnTargetChanged(channel);
            break;
          case nameof(Channel.InputFileName):
            ChannelOnInputFileNameChanged(channel.InputFileName);
            break;
          default:
            break;
        }
      }
    }

    private void ChannelOnTargetChanged(Channel channel)
    {
      if (channel.Target != null)
      {
        // Assigning otherChannel.Target re-enters through ChannelOnPropertyChanged, but that
        // changes a channel, not the collection, so the loop is not broken. Example: if B is on
        // device X and A is then set to X, B is set to null, and IsReady turns false until B gets
        // another target.
        foreach (var otherChannel in Channels)
        {
          if (channel != otherChannel
              && !(channel.Target is NoneChannelTarget)
              && !(channel.Target is AudioFileChannelTarget)
              && !(channel.Target is VideoFileChannelTarget)
              && channel.Target == otherChannel.Target)
          {
            otherChannel.Target = null;
          }
        }
      }

      UpdateIsReady();
    }

    private void ChannelOnInputFileNameChanged(string inputFileName)
    {
      UpdateIsReady();
    }

    private void UpdateIsReady()
    {
      var result = true;
      foreach (var channel in Channels)
      {
        // Ready only if every channel has a target, no required channel is on None, and every file
        // target names an existing file; File.Exists returns false for null or empty names. With
        // no channels, IsReady is true.
        if (channel.Target == null
            || ((channel.IsTargetNone && !channel.IsOptional)
                || ((channel.Target is AudioFileChannelTarget && !File.Exists(channel.InputFileName))
                    || ((channel.Target is VideoFileChannelTarget) && !File.Exists(channel.InputFileName)))))
        {
          result = false;
          break;
        }
      }

      IsReady = result;
    }
  }
}
