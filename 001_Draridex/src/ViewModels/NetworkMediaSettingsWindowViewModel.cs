/*
 * Backs the network media settings window by copying six network values from MainDataModel into
 * read-only properties: port, server state, IP address, audio and video base ports, and server
 * version. PropertyChanged keeps these values current. Each command forwards to the model. The
 * update command is enabled only while the server state is OldVersion. OK updates the channel
 * targets and then asks for the window to close with a true dialog result. Unloading sets
 * MainDataModel to null, which unsubscribes and resets every shown value.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Gazette.ComponentModel;
using Gazette.Windows.Input;
using Gazette.Windows.Interactivity;
using Draridex.DataModels;
namespace Draridex.ViewModels
{
    public class NetworkMediaSettingsWindowViewModel
        : ViewModelBase
    {
        private MainDataModel _mainDataModel;
        /// <summary>
        /// Copies of the model's values, written only through the change handlers, since the public
        /// properties have private setters.
        /// </summary>
        private int _serverPort;
        private NetworkMediaServerState _serverState;
        private string _serverIpAddress;
        private int _audioBasePort;
        private int _videoBasePort;
        private string _serverVersion;

        private RelayCommand<RoutedEventArgs> _windowUnloadedCommand;
        private RelayCommand _detectIpAddressCommand;
        private RelayCommand _updateServerSoftwareCommand;
        private RelayCommand _okCommand;

        public MainDataModel MainDataModel
        {
            get { return _mainDataModel; }
            set
            {
                // The previous model is kept so its handler can be removed after SetProperty
                // replaces the field.
                var oldMainDataModel = MainDataModel;
                if (SetProperty(ref _mainDataModel, value))
                {
                    if (oldMainDataModel != null)
                    {
                        oldMainDataModel.PropertyChanged -= MainDataModelOnPropertyChanged;
                        // Resets run in the reverse order of the copy below: empty version, zero
                        // ports, a null address and the NotFound state. NotFound also disables the
                        // update command through the ServerState setter.
                        MainDataModelOnNetworkMediaServerVersionChanged("");
                        MainDataModelOnNetworkVideoBasePortChanged(0);
                        MainDataModelOnNetworkAudioBasePortChanged(0);
                        MainDataModelOnNetworkMediaServerIpAddressChanged(null);
                        MainDataModelOnNetworkMediaServerStateChanged(NetworkMediaServerState.NotFound);
                        MainDataModelOnNetworkMediaPortChanged(0);
                    }

                    if (MainDataModel != null)
                    {
                        // Values are copied before subscribing, so the window shows the new
                        // model's state at once instead of waiting for its next change.
                        MainDataModelOnNetworkMediaPortChanged(MainDataModel.NetworkMediaPort);
                        MainDataModelOnNetworkMediaServerStateChanged(MainDataModel.NetworkMediaServerState);
                        MainDataModelOnNetworkMediaServerIpAddressChanged(MainDataModel.NetworkMediaServerIpAddress);
                        MainDataModelOnNetworkAudioBasePortChanged(MainDataModel.NetworkAudioBasePort);
                        MainDataModelOnNetworkVideoBasePortChanged(MainDataModel.NetworkVideoBasePort);
                        MainDataModelOnNetworkMediaServerVersionChanged(MainDataModel.NetworkMediaServerVersion);
                        MainDataModel.PropertyChanged += MainDataModelOnPropertyChanged;
                    }

                    // Detect, update and OK all require a model, so their enabled state is
                    // re-evaluated whenever the model is replaced or cleared.
                    _detectIpAddressCommand.RaiseCanExecuteChanged();
                    _updateServerSoftwareCommand.RaiseCanExecuteChanged();
                    _okCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public int ServerPort
        {
            get { return _serverPort; }
            private set
            {
                SetProperty(ref _serverPort, value);
            }
        }

        public NetworkMediaServerState ServerState
        {
            get { return _serverState; }
            private set
            {
                // Only a real change of state re-evaluates the update command, whose CanExecute
                // depends on ServerState.
                if (SetProperty(ref _serverState, value))
                {
                    _updateServerSoftwareCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string ServerIpAddress
        {
            get { return _serverIpAddress; }
            private set
            {
                SetProperty(ref _serverIpAddress, value);
            }
        }

        public int AudioBasePort
        {
            get { return _audioBasePort; }
            private set
            {
                SetProperty(ref _audioBasePort, value);
            }
        }

        public int VideoBasePort
        {
            get { return _videoBasePort; }
            private set
            {
                SetProperty(ref _videoBasePort, value);
            }
        }

        public string ServerVersion
        {
            get { return _serverVersion; }
            private set
            {
                SetProperty(ref _serverVersion, value);
            }
        }

        public ICommand WindowUnloadedCommand
        {
            get { return _windowUnloadedCommand; }
        }

        public ICommand DetectIpAddressCommand
        {
            get { return _detectIpAddressCommand; }
        }

        public ICommand UpdateServerSoftwareCommand
        {
            get { return _updateServerSoftwareCommand; }
        }

        public ICommand OkCommand
        {
            get { return _okCommand; }
        }

        public NetworkMediaSettingsWindowViewModel()
        {
            _windowUnloadedCommand = new RelayCommand<RoutedEventArgs>(WindowUnloadedCommandOnExecute, WindowUnloadedCommandOnCanExecute);
            _detectIpAddressCommand = new RelayCommand(DetectIpAddressCommandOnExecute, DetectIpAddressCommandOnCanExecute);
            _updateServerSoftwareCommand = new RelayCommand(UpdateServerSoftwareCommandOnExecute, UpdateServerSoftwareCommandOnCanExecute);
            _okCommand = new RelayCommand(OkCommandOnExecute, OkCommandOnCanExecute);
        }

        private void MainDataModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is MainDataModel mainDataModel)
            {
                // Property names not listed here are ignored. Each case passes the new value to
                // the same handler the MainDataModel setter uses for copying and resetting, so
                // both paths set the properties identically.
                switch (e.PropertyName)
                {
                    case nameof(MainDataModel.NetworkMediaPort):
                        MainDataModelOnNetworkMediaPortChanged(mainDataModel.NetworkMediaPort);
                        break;
                    case nameof(MainDataModel.NetworkMediaServerState):
                        MainDataModelOnNetworkMediaServerStateChanged(mainDataModel.NetworkMediaServerState);
                        break;
                    case nameof(MainDataModel.NetworkMediaServerIpAddress):
                        MainDataModelOnNetworkMediaServerIpAddressChanged(mainDataModel.NetworkMediaServerIpAddress);
                        break;
                    case nameof(MainDataModel.NetworkAudioBasePort):
                        MainDataModelOnNetworkAudioBasePortChanged(mainDataModel.NetworkAudioBasePort);
                        break;
                    case nameof(MainDataModel.NetworkVideoBasePort):
                        MainDataModelOnNetworkVideoBasePortChanged(mainDataModel.NetworkVideoBasePort);
                        break;
                    case nameof(MainDataModel.NetworkMediaServerVersion):
                        MainDataModelOnNetworkMediaServerVersionChanged(mainDataModel.NetworkMediaServerVersion);
                        break;
                }
            }
        }

        private void MainDataModelOnNetworkMediaPortChanged(int networkMediaPort)
        {
            ServerPort = networkMediaPort;
        }

        private void MainDataModelOnNetworkMediaServerStateChanged(NetworkMediaServerState networkMediaServerState)
        {
            ServerState = networkMediaServerState;
        }

        private void MainDataModelOnNetworkMediaServerIpAddressChanged(string networkMediaServerIpAddress)
        {
            ServerIpAddress = networkMediaServerIpAddress;
        }

        private void MainDataModelOnNetworkAudioBasePortChanged(int networkAudioBasePort)
        {
            AudioBasePort = networkAudioBasePort;
        }

        private void MainDataModelOnNetworkVideoBasePortChanged(int networkVideoBasePort)
        {
            VideoBasePort = networkVideoBasePort;
        }

        private void MainDataModelOnNetworkMediaServerVersionChanged(string networkMediaServerVersion)
        {
            ServerVersion = networkMediaServerVersion;
        }

        private void WindowUnloadedCommandOnExecute(RoutedEventArgs e)
        {
            // Detaches through the property setter, which removes the handler and resets the shown
            // values; afterwards every command, this one included, reports that it cannot execute.
            MainDataModel = null;
        }

        private bool WindowUnloadedCommandOnCanExecute(RoutedEventArgs e)
        {
            return MainDataModel != null;
        }

        private void DetectIpAddressCommandOnExecute()
        {
            // CanExecute requires a model, so MainDataModel is set whenever this runs through the
            // command; the update and OK bodies rely on the same check.
            MainDataModel.DetectNetworkMediaServer();
        }

        private bool DetectIpAddressCommandOnCanExecute()
        {
            return MainDataModel != null;
        }

        private void UpdateServerSoftwareCommandOnExecute()
        {
            MainDataModel.UpdateNetworkMediaServerSoftware();
        }

        private bool UpdateServerSoftwareCommandOnCanExecute()
        {
            // For example, with a model attached, OldVersion enables the update and NotFound
            // disables it; the ServerState setter raises CanExecuteChanged, so the button follows
            // each state change.
            return MainDataModel != null && ServerState == NetworkMediaServerState.OldVersion;
        }

        private void OkCommandOnExecute()
        {
            // Channel targets are updated first, and only then is a window management request with
            // DialogResult true raised to whoever handles this view model's service requests.
            MainDataModel.UpdateChannelTargets();

            var windowManagementServiceRequest = new WindowManagementServiceRequest();
            windowManagementServiceRequest.DialogResult = true;
            RaiseServiceRequested(windowManagementServiceRequest);
        }

        private bool OkCommandOnCanExecute()
        {
            return MainDataModel != null;
        }
    }
}
