/*
 * Mirrors a MainDataModel into bindable state for a channel selection page: the model's Logics,
 * SelectedLogic and NetworkMediaServerState, plus the selected Logic's Channels (each wrapped in
 * an AudioChannelViewModel or VideoChannelViewModel) and its IsReady flag. Attaching a model
 * through the MainDataModel setter copies those values once and then follows the model's
 * PropertyChanged; selecting a Logic does the same one level down through
 * SelectedLogicOnPropertyChanged. Detaching, which PageUnloadedCommand does by setting
 * MainDataModel to null, resets every mirrored value and removes the handlers, and replaced
 * channel view models are disposed. The commands either change the selected Logic's Status or
 * forward to the model, and each state change that a CanExecute reads raises that command's
 * CanExecuteChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows;
using Draridex.DataModels;
using Draridex.Framework;
using Draridex.Views;
using Gazette.ComponentModel;
using Gazette.Windows.Input;
using Gazette.Windows.Interactivity;
using System.Windows.Input;

namespace Draridex.ViewModels
{
    public class ChannelSelectionPageViewModel : ViewModelBase
    {
        private MainDataModel _mainDataModel;
        private ObservableCollection<Logic> _logics;
        private Logic _selectedLogic;
        private ObservableCollection<ChannelViewModel> _channels;
        private bool _isReady;
        private NetworkMediaServerState _networkMediaServerState;
        private readonly RelayCommand<RoutedEventArgs> _pageUnloadedCommand;
        private readonly RelayCommand _determineCommand;
        private readonly RelayCommand _backCommand;
        private readonly RelayCommand _updateChannelTargetsCommand;
        private readonly RelayCommand _detectNetworkMediaServerCommand;
        private readonly RelayCommand _showNetworkMediaSettingsDialogCommand;

        public MainDataModel MainDataModel
        {
            get { return _mainDataModel; }
            set
            {
                // The previous model is read before SetProperty overwrites the field, because its
                // PropertyChanged handler must be removed from that instance and not from the new
                // one.
                var currentMainDataModel = MainDataModel;
                if (SetProperty(ref _mainDataModel, value))
                {
                    
                    if (currentMainDataModel is not null)
                    {
                        currentMainDataModel.PropertyChanged -= MainDataModelOnPropertyChanged;
                        // Resets mirrored state in reverse order of the attach below. Setting
                        // SelectedLogic to null also unsubscribes from the old Logic and disposes
                        // its channel view models. When a new model follows, these values are
                        // overwritten straight away.
                        MainDataModelOnNetworkMediaServerStateChanged(NetworkMediaServerState.NotFound);
                        MainDataModelOnSelectedLogicChanged(null);
                        MainDataModelOnLogicsChanged(null);
                    }
                    
                    if (MainDataModel is not null)
                    {
                        // Values are copied once here; after the subscription on the next steps,
                        // later changes arrive only through MainDataModelOnPropertyChanged.
                        MainDataModelOnLogicsChanged(MainDataModel.Logics);
                        MainDataModelOnSelectedLogicChanged(MainDataModel.SelectedLogic);
                        MainDataModelOnNetworkMediaServerStateChanged(MainDataModel.NetworkMediaServerState);
                        MainDataModel.PropertyChanged += MainDataModelOnPropertyChanged;
                    }
                    
                    // Every CanExecute below checks MainDataModel for null, so all six commands
                    // are told to re-query when the model is attached or detached.
                    _pageUnloadedCommand.RaiseCanExecuteChanged();
                    _determineCommand.RaiseCanExecuteChanged();
                    _backCommand.RaiseCanExecuteChanged();
                    _updateChannelTargetsCommand.RaiseCanExecuteChanged();
                    _detectNetworkMediaServerCommand.RaiseCanExecuteChanged();
                    _showNetworkMediaSettingsDialogCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ObservableCollection<Logic> Logics
        {
            get { return _logics; }
            private set
            {
                var currentLogics = Logics;
                if (SetProperty(ref _logics, value))
                {
                    // Moves the CollectionChanged handler from the old collection to the new one,
                    // so adding or removing a Logic re-evaluates BackCommand, which reads
                    // Logics.Count.
                    if (currentLogics is not null)
                    {
                        currentLogics.CollectionChanged -= LogicsOnCollectionChanged;
                    }
                    
                    if (Logics is not null)
                    {
                        Logics.CollectionChanged += LogicsOnCollectionChanged;
                    }
                }
            }
        }

        public Logic SelectedLogic
        {
            get { return _selectedLogic; }
            private set
            {
                var currentLogic = SelectedLogic;
                if (SetProperty(ref _selectedLogic, value))
                {
                    if (currentLogic is not null)
                    {
                        currentLogic.PropertyChanged -= SelectedLogicOnPropertyChanged;
                        // IsReady is forced to false before the channels go away, and on attach
                        // the channels are built before IsReady is copied, so DetermineCommand is
                        // never enabled while Channels belongs to a different Logic.
                        SelectedLogicOnIsReadyChanged(false);
                        SelectedLogicOnChannelsChanged(null);
                    }
                    
                    if (SelectedLogic is not null)
                    {
                        SelectedLogicOnChannelsChanged(SelectedLogic.Channels);
                        SelectedLogicOnIsReadyChanged(SelectedLogic.IsReady);
                        SelectedLogic.PropertyChanged += SelectedLogicOnPropertyChanged;
                    }
                    
                    // Both DetermineCommand and BackCommand require a non-null SelectedLogic.
                    _determineCommand.RaiseCanExecuteChanged();
                    _backCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ObservableCollection<ChannelViewModel> Channels
        {
            get { return _channels; }
            private set { SetProperty(ref _channels, value); }
        }

        public bool IsReady
        {
            get { return _isReady; }
            private set
            {
                // Only a real change re-queries DetermineCommand, whose CanExecute requires
                // IsReady.
                if (SetProperty(ref _isReady, value))
                {
                    _determineCommand.RaiseCanExecuteChanged();
                }
            }
        }
        
        public NetworkMediaServerState NetworkMediaServerState
        {
            get { return _networkMediaServerState; }
            private set { SetProperty(ref _networkMediaServerState, value); }
        }
        
        public ICommand PageUnloadedCommand
        {
            get { return _pageUnloadedCommand; }
        }

        public ICommand DetermineCommand
        {
            get { return _determineCommand; }
        }

        public ICommand BackCommand
        {
            get { return _backCommand; }
        }
        
        public ICommand UpdateChannelTargetsCommand
        {
            get { return _updateChannelTargetsCommand; }
        }
        
        public ICommand DetectNetworkMediaServerCommand
        {
            get { return _detectNetworkMediaServerCommand; }
        }
        
        public ICommand ShowNetworkMediaSettingsDialogCommand
        {
            get { return _showNetworkMediaSettingsDialogCommand; }
        }

        /// <summary>
        /// MainDataModel starts as null, so every command reports CanExecute false until a model is
        /// assigned.
        /// </summary>
        public ChannelSelectionPageViewModel()
        {
            _pageUnloadedCommand = new RelayCommand<RoutedEventArgs>(PageUnloadedCommandOnExecute, PageUnloadedCommandOnCanExecute);
            _determineCommand = new RelayCommand(DetermineCommandOnExecute, DetermineCommandOnCanExecute);
            _backCommand = new RelayCommand(BackCommandOnExecute, BackCommandOnCanExecute);
            _updateChannelTargetsCommand = new RelayCommand(UpdateChannelTargetsCommandOnExecute, UpdateChannelTargetsCommandOnCanExecute);
            _detectNetworkMediaServerCommand = new RelayCommand(DetectNetworkMediaServerCommandOnExecute, DetectNetworkMediaServerCommandOnCanExecute);
            _showNetworkMediaSettingsDialogCommand = new RelayCommand(ShowNetworkMediaSettingsDialogCommandOnExecute, ShowNetworkMediaSettingsDialogCommandOnCanExecute);
        }

        private void MainDataModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to property names other than the three handled below are ignored.
            if (sender is not MainDataModel mainDataModel)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(MainDataModel.Logics):
                {
                    MainDataModelOnLogicsChanged(mainDataModel.Logics);
                    break;
                }
                
                case nameof(MainDataModel.SelectedLogic):
                {
                    MainDataModelOnSelectedLogicChanged(mainDataModel.SelectedLogic);
                    break;
                }
                
                case nameof(MainDataModel.NetworkMediaServerState):
                {
                    MainDataModelOnNetworkMediaServerStateChanged(mainDataModel.NetworkMediaServerState);
                    break;
                }
            }
        }
        
        private void MainDataModelOnLogicsChanged(ObservableCollection<Logic> logics)
        {
            Logics = logics;
        }
        
        private void MainDataModelOnSelectedLogicChanged(Logic selectedLogic)
        {
            SelectedLogic = selectedLogic;
        }
        
        private void MainDataModelOnNetworkMediaServerStateChanged(NetworkMediaServerState networkMediaServerState)
        {
            NetworkMediaServerState = networkMediaServerState;
        }
        
        private void LogicsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is ObservableCollection<Logic>)
            {
                _backCommand.RaiseCanExecuteChanged();
            }
        }

        private void SelectedLogicOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not Logic logic)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(Logic.Channels):
                {
                    SelectedLogicOnChannelsChanged(logic.Channels);
                    break;
                }

                case nameof(Logic.IsReady):
                {
                    SelectedLogicOnIsReadyChanged(logic.IsReady);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a fresh collection instead of editing the old one. For example, two AudioChannels
        /// and one VideoChannel give three view models in the same order, and a Channel of neither
        /// type gets no view model. A null input leaves Channels null.
        /// </summary>
        private void SelectedLogicOnChannelsChanged(ObservableCollection<Channel> channels)
        {
            var current = Channels;

            ObservableCollection<ChannelViewModel> viewModels = null;
            if (channels is not null)
            {
                viewModels = new ObservableCollection<ChannelViewModel>();
                foreach (var channel in channels)
                {
                    if (channel is AudioChannel audioChannel)
                    {
                        viewModels.Add(new AudioChannelViewModel(audioChannel));
                    }
                    else if (channel is VideoChannel videoChannel)
                    {
                        viewModels.Add(new VideoChannelViewModel(videoChannel));
                    }
                }
            }
            // The old view models are disposed only after Channels has been replaced with the new
            // collection, and disposing unhooks them from their channels.
            Channels = viewModels;

            if (current is not null)
            {
                foreach (var channelViewModel in current)
                {
                    channelViewModel.Dispose();
                }
            }
        }
        
        private void SelectedLogicOnIsReadyChanged(bool isReady)
        {
            IsReady = isReady;
        }

        private void PageUnloadedCommandOnExecute(RoutedEventArgs e)
        {
            // Detaching releases every handler this view model placed on the model, its Logics
            // collection and the selected Logic.
            MainDataModel = null;
        }
        
        private bool PageUnloadedCommandOnCanExecute(RoutedEventArgs e)
        {
            return MainDataModel is not null;
        }
        
        private void DetermineCommandOnExecute()
        {
            // CanExecute has already checked that SelectedLogic is non-null and ready.
            SelectedLogic.Status = LogicStatus.Running;
        }
        
        private bool DetermineCommandOnCanExecute()
        {
            return MainDataModel is not null && SelectedLogic is not null && IsReady;
        }
        
        private void BackCommandOnExecute()
        {
            // Returns to the logic list by changing the Logic's Status, not by changing the
            // selection.
            SelectedLogic.Status = LogicStatus.LogicSelection;
        }
        
        private bool BackCommandOnCanExecute()
        {
            // Requires at least two Logics: with Count 1 the command is disabled, and with Count 2
            // it is enabled.
            return MainDataModel is not null && 1 < Logics.Count && SelectedLogic is not null;
        }

        private void UpdateChannelTargetsCommandOnExecute()
        {
            MainDataModel.UpdateChannelTargets();
        }
        
        private bool UpdateChannelTargetsCommandOnCanExecute()
        {
            return MainDataModel is not null;
        }
        
        private void DetectNetworkMediaServerCommandOnExecute()
        {
            // When the server state is OldVersion, the settings dialog is opened instead of
            // starting detection, through the other command so its CanExecute still applies. Any
            // other state asks the model to detect again.
            if (NetworkMediaServerState == NetworkMediaServerState.OldVersion)
            {
                if (ShowNetworkMediaSettingsDialogCommand.CanExecute(null))
                {
                    ShowNetworkMediaSettingsDialogCommand.Execute(null);
                }
            }
            else
            {
                MainDataModel.DetectNetworkMediaServer();
            }
        }
        
        private bool DetectNetworkMediaServerCommandOnCanExecute()
        {
            return MainDataModel is not null;
        }
        
        private void ShowNetworkMediaSettingsDialogCommandOnExecute()
        {
            // The window is identified by its full type name in a service request; this view model
            // does not create the window itself.
            RaiseServiceRequested(new WindowManagementServiceRequest()
            {
                Action = WindowManagementAction.Show,
                WindowTypeName = typeof(NetworkMediaSettingsWindow).FullName
            });
        }
        
        private bool ShowNetworkMediaSettingsDialogCommandOnCanExecute()
        {
            return MainDataModel is not null;
        }
    }
}
