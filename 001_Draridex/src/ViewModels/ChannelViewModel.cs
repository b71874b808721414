using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Draridex.DataModels;
using Draridex.Framework;
using Gazette.ComponentModel;

namespace Draridex.ViewModels
{
    /// <summary>
    /// Wraps a Channel for binding: the targets it supports out of the MainDataModel's shared
    /// list, its target and its input file name. Writes go to the channel, and the fields follow
    /// the channel's change notifications.
    /// </summary>
    public abstract class ChannelViewModel : ViewModelBase
    {
        private bool _isDisposed;
        private ObservableCollection<ChannelTarget> _targets;
        private ChannelTarget _selectedTarget;
        private string _inputFileName;

        public ChannelType Type
        {
            get { return Channel.Type; }
        }

        public string Name
        {
            get { return Channel.Name; }
        }

        public ObservableCollection<ChannelTarget> Targets
        {
            get { return _targets; }
            private set { SetProperty(ref _targets, value); }
        }

        /// <summary>
        /// Null is not a choice of the target combo box: it writes null only when its items go
        /// away (the page unloads, the list is updated), which must not unbind the channel.
        /// </summary>
        public ChannelTarget SelectedTarget
        {
            get { return _selectedTarget; }
            set
            {
                if (value is not null)
                {
                    Channel.Target = value;
                }
            }
        }

        public string InputFileName
        {
            get { return _inputFileName; }
            set { Channel.InputFileName = value; }
        }

        /// <summary>
        /// The shared target list is the one of the MainDataModel in the application's resources.
        /// </summary>
        protected ChannelViewModel(Channel channel)
        {
            _isDisposed = false;
            Channel = channel;
            MainDataModel = (MainDataModel)Application.Current.Resources["MainDataModel"];

            MainDataModelOnChannelTargetsChanged(MainDataModel.ChannelTargets);
            ChannelOnTargetChanged(Channel.Target);
            ChannelOnInputFileNameChanged(Channel.InputFileName);

            MainDataModel.PropertyChanged += MainDataModelOnPropertyChanged;
            Channel.PropertyChanged += ChannelOnPropertyChanged;
        }

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// May be called again; only the first call unsubscribes.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                MainDataModel.PropertyChanged -= MainDataModelOnPropertyChanged;
                Channel.PropertyChanged -= ChannelOnPropertyChanged;
            }

            _isDisposed = true;
        }

        private Channel Channel { get; }

        private MainDataModel MainDataModel { get; }

        private void MainDataModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is MainDataModel mainDataModel && e.PropertyName == nameof(MainDataModel.ChannelTargets))
            {
                MainDataModelOnChannelTargetsChanged(mainDataModel.ChannelTargets);
            }
        }

        private void ChannelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not Channel channel)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(Channel.Target):
                {
                    ChannelOnTargetChanged(channel.Target);
                    break;
                }

                case nameof(Channel.InputFileName):
                {
                    ChannelOnInputFileNameChanged(channel.InputFileName);
                    break;
                }
            }
        }

        private void MainDataModelOnChannelTargetsChanged(ObservableCollection<ChannelTarget> channelTargets)
        {
            Targets = new ObservableCollection<ChannelTarget>(channelTargets.Where(Channel.IsTargetSupported));
        }

        private void ChannelOnTargetChanged(ChannelTarget target)
        {
            SetProperty(ref _selectedTarget, target, nameof(SelectedTarget));
        }

        private void ChannelOnInputFileNameChanged(string inputFileName)
        {
            SetProperty(ref _inputFileName, inputFileName, nameof(InputFileName));
        }
    }
}
