using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Draridex.Framework;
using Gazelle.Clr;
using Gazette.ComponentModel;

namespace Draridex.DataModels
{
    /// <summary>
    /// The program's one data model: the logics found beside the program and the selected one, the
    /// channel targets that all channels share, the network media server, and the settings of all
    /// of them. Its members are used on the UI thread, where its changes are raised.
    /// </summary>
    public class MainDataModel : BindableBase
    {
        // Network media server protocol: one plain ASCII UDP datagram each way, sent to
        // NetworkMediaPort. "DETECT" is answered with "<version> <audio base port> <video base
        // port>", e.g. "2.0.0 50100 50200", by a datagram whose sender is the server; "UPDATE"
        // makes the server update its software and is answered with "OK".
        private const string DetectRequest = "DETECT";
        private const string UpdateRequest = "UPDATE";
        private static readonly TimeSpan NetworkMediaServerTimeout = TimeSpan.FromSeconds(1);
        private static readonly Version RequiredNetworkMediaServerVersion = new Version(2, 0, 0);

        private readonly int _networkMediaPort;
        private readonly string _networkMediaServerAddress;
        private Logic _selectedLogic;
        private WindowState _windowState;
        private ObservableCollection<ChannelTarget> _channelTargets;
        private NetworkMediaServerState _networkMediaServerState;
        private string _networkMediaServerIpAddress;
        private int _networkAudioBasePort;
        private int _networkVideoBasePort;
        private string _networkMediaServerVersion;

        public ObservableCollection<Logic> Logics { get; }

        public Logic SelectedLogic
        {
            get { return _selectedLogic; }
            set { SetProperty(ref _selectedLogic, value); }
        }

        public WindowState WindowState
        {
            get { return _windowState; }
            set { SetProperty(ref _windowState, value); }
        }

        /// <summary>
        /// One shared list: a capture device can be chosen by one channel only, which Logic checks
        /// by reference.
        /// </summary>
        public ObservableCollection<ChannelTarget> ChannelTargets
        {
            get { return _channelTargets; }
            private set { SetProperty(ref _channelTargets, value); }
        }

        public int NetworkMediaPort
        {
            get { return _networkMediaPort; }
        }

        public NetworkMediaServerState NetworkMediaServerState
        {
            get { return _networkMediaServerState; }
            private set { SetProperty(ref _networkMediaServerState, value); }
        }

        public string NetworkMediaServerIpAddress
        {
            get { return _networkMediaServerIpAddress; }
            private set { SetProperty(ref _networkMediaServerIpAddress, value); }
        }

        public int NetworkAudioBasePort
        {
            get { return _networkAudioBasePort; }
            private set { SetProperty(ref _networkAudioBasePort, value); }
        }

        public int NetworkVideoBasePort
        {
            get { return _networkVideoBasePort; }
            private set { SetProperty(ref _networkVideoBasePort, value); }
        }

        public string NetworkMediaServerVersion
        {
            get { return _networkMediaServerVersion; }
            private set { SetProperty(ref _networkMediaServerVersion, value); }
        }

        /// <summary>
        /// Must be created on the UI thread, since the logics make their channels and WPF objects
        /// there. The channels get their targets from InitializeChannelTargetsAsync.
        /// </summary>
        public MainDataModel()
        {
            var settings = new MainDataModelSettings();
            _windowState = settings.WindowState;
            _networkMediaPort = settings.NetworkMediaPort;
            _networkMediaServerAddress = settings.NetworkMediaServerAddress;
            _networkMediaServerVersion = "";
            _channelTargets = new ObservableCollection<ChannelTarget>();
            Logics = new ObservableCollection<Logic>(FindLogicTypes().Select(type => (Logic)Activator.CreateInstance(type)));
            _selectedLogic = Logics.FirstOrDefault(logic => logic.Name == settings.SelectedLogicName);
        }

        /// <summary>
        /// Enumerates the targets on a worker thread; back on the calling UI thread, gives them to
        /// the channels, restores each channel's settings and then each logic's own.
        /// </summary>
        public async Task InitializeChannelTargetsAsync()
        {
            var targets = await Task.Run(EnumerateChannelTargets);
            SetChannelTargets(targets);
            foreach (var logic in Logics)
            {
                foreach (var channel in logic.Channels)
                {
                    LoadChannelSettings(new ChannelSettings(GetChannelSettingsKey(logic, channel)), channel);
                }

                logic.LoadSettings();
            }
        }

        public void UpdateChannelTargets()
        {
            SetChannelTargets(EnumerateChannelTargets());
        }

        public void SaveSettings()
        {
            var settings = new MainDataModelSettings();
            settings.WindowState = WindowState;
            settings.SelectedLogicName = SelectedLogic?.Name ?? "";
            settings.NetworkMediaPort = NetworkMediaPort;
            settings.NetworkMediaServerAddress = _networkMediaServerAddress;
            settings.Save();

            foreach (var logic in Logics)
            {
                foreach (var channel in logic.Channels)
                {
                    var channelSettings = new ChannelSettings(GetChannelSettingsKey(logic, channel));
                    channelSettings.TargetId = channel.Target?.Id ?? "";
                    channelSettings.InputFileName = channel.InputFileName ?? "";
                    if (channel is VideoChannel videoChannel)
                    {
                        channelSettings.VideoTargetMirroringOperation = videoChannel.MirroringOperation;
                        channelSettings.VideoTargetSelectedFormat = videoChannel.SelectedFormat?.ToString() ?? "";
                    }

                    channelSettings.Save();
                }

                logic.SaveSettings();
            }
        }

        /// <summary>
        /// Returns at once; the values change on this (UI) thread when the answer or the timeout
        /// comes. An unexpected error goes to the dispatcher, which reports it.
        /// </summary>
        public async void DetectNetworkMediaServer()
        {
            await DetectNetworkMediaServerAsync();
        }

        /// <summary>
        /// Asks the detected server to update its software, then detects again to show its new
        /// version.
        /// </summary>
        public async void UpdateNetworkMediaServerSoftware()
        {
            await RequestNetworkMediaServerAsync(NetworkMediaServerIpAddress, UpdateRequest);
            await DetectNetworkMediaServerAsync();
        }

        public override void Dispose()
        {
            foreach (var logic in Logics)
            {
                logic.Dispose();
            }

            foreach (var target in ChannelTargets)
            {
                target.Dispose();
            }
        }

        /// <summary>
        /// Asks NetworkMediaServerAddress (this machine, or a broadcast address for the local
        /// network) for the server; no answer within the timeout clears the values.
        /// </summary>
        private async Task DetectNetworkMediaServerAsync()
        {
            var answer = await RequestNetworkMediaServerAsync(_networkMediaServerAddress, DetectRequest);
            var fields = answer is null ? null : Encoding.ASCII.GetString(answer.Value.Buffer).Split(' ');
            if (fields is { Length: 3 }
                && Version.TryParse(fields[0], out var version)
                && int.TryParse(fields[1], out var audioBasePort)
                && int.TryParse(fields[2], out var videoBasePort))
            {
                NetworkMediaServerIpAddress = answer.Value.RemoteEndPoint.Address.ToString();
                NetworkAudioBasePort = audioBasePort;
                NetworkVideoBasePort = videoBasePort;
                NetworkMediaServerVersion = fields[0];
                NetworkMediaServerState = version < RequiredNetworkMediaServerVersion ? NetworkMediaServerState.OldVersion : NetworkMediaServerState.Found;
            }
            else
            {
                NetworkMediaServerIpAddress = null;
                NetworkAudioBasePort = 0;
                NetworkVideoBasePort = 0;
                NetworkMediaServerVersion = "";
                NetworkMediaServerState = NetworkMediaServerState.NotFound;
            }
        }

        private static string GetChannelSettingsKey(Logic logic, Channel channel)
        {
            return logic.Name + "." + channel.Name;
        }

        /// <summary>
        /// Every concrete Logic with a public parameterless constructor in the assemblies beside
        /// the program.
        /// </summary>
        private static IEnumerable<Type> FindLogicTypes()
        {
            foreach (var fileName in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(fileName);
                }
                catch (BadImageFormatException)
                {
                    // A native library holds no logic.
                    continue;
                }

                foreach (var type in assembly.GetExportedTypes())
                {
                    if (typeof(Logic).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) is not null)
                    {
                        yield return type;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on any thread. Disposing an enumerator leaves its devices alone: each target owns
        /// and disposes its device.
        /// </summary>
        private static List<ChannelTarget> EnumerateChannelTargets()
        {
            var targets = new List<ChannelTarget>();
            var audioDeviceEnumerator = new AudioDeviceEnumerator();
            try
            {
                targets.AddRange(audioDeviceEnumerator.CaptureDevices.Select(device => new AudioChannelTarget(device)));
            }
            finally
            {
                audioDeviceEnumerator.Dispose();
            }

            var videoCaptureDeviceEnumerator = new VideoCaptureDeviceEnumerator();
            try
            {
                targets.AddRange(videoCaptureDeviceEnumerator.CaptureDevices.Select(device => new VideoChannelTarget(device)));
            }
            finally
            {
                videoCaptureDeviceEnumerator.Dispose();
            }

            targets.Add(new NoneChannelTarget());
            targets.Add(new AudioFileChannelTarget());
            targets.Add(new VideoFileChannelTarget());
            return targets;
        }

        /// <summary>
        /// A target whose Id is already listed stays (with its device and its channels) and the
        /// found duplicate is disposed; a channel whose target is no longer found gets none, and
        /// that target is disposed once the new list is out.
        /// </summary>
        private void SetChannelTargets(List<ChannelTarget> foundTargets)
        {
            var oldTargets = ChannelTargets;
            var targets = new ObservableCollection<ChannelTarget>();
            foreach (var foundTarget in foundTargets)
            {
                var oldTarget = oldTargets.FirstOrDefault(target => target.Id == foundTarget.Id);
                if (oldTarget is null)
                {
                    targets.Add(foundTarget);
                }
                else
                {
                    targets.Add(oldTarget);
                    foundTarget.Dispose();
                }
            }

            foreach (var channel in Logics.SelectMany(logic => logic.Channels))
            {
                if (channel.Target is not null && !targets.Contains(channel.Target))
                {
                    channel.Target = null;
                }
            }

            ChannelTargets = targets;
            foreach (var oldTarget in oldTargets.Where(target => !targets.Contains(target)))
            {
                oldTarget.Dispose();
            }
        }

        /// <summary>
        /// The saved format is matched by its text among the formats of the restored device.
        /// </summary>
        private void LoadChannelSettings(ChannelSettings channelSettings, Channel channel)
        {
            channel.InputFileName = channelSettings.InputFileName;
            channel.Target = ChannelTargets.FirstOrDefault(target => target.Id == channelSettings.TargetId && channel.IsTargetSupported(target));
            if (channel is VideoChannel videoChannel)
            {
                videoChannel.MirroringOperation = channelSettings.VideoTargetMirroringOperation;
                var selectedFormat = videoChannel.Formats?.FirstOrDefault(format => format.ToString() == channelSettings.VideoTargetSelectedFormat);
                if (selectedFormat is not null)
                {
                    videoChannel.SelectedFormat = selectedFormat;
                }
            }
        }

        /// <summary>
        /// Sends one request and waits, at most the timeout, for one answer; null when none came.
        /// </summary>
        private async Task<UdpReceiveResult?> RequestNetworkMediaServerAsync(string address, string request)
        {
            using (var udpClient = new UdpClient())
            using (var cancellationTokenSource = new CancellationTokenSource(NetworkMediaServerTimeout))
            {
                udpClient.EnableBroadcast = true;
                try
                {
                    var datagram = Encoding.ASCII.GetBytes(request);
                    await udpClient.SendAsync(datagram, datagram.Length, address, NetworkMediaPort);
                    return await udpClient.ReceiveAsync(cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
                catch (SocketException)
                {
                    // On Windows an unreachable port on this machine ends the wait at once.
                    return null;
                }
            }
        }
    }
}
