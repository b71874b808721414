// Stand-in for the network audio sink of Gazelle's native media core (not in the repository): while
// it runs, a UDP socket on its port receives datagrams of interleaved little-endian float samples,
// and each one becomes a block of sample data.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace GazelleCore
{
    public enum NativeSinkState
    {
        Stopped,
        Running,
        Failed,
    }

    public sealed unsafe class NativeNetworkAudioSink : NativeObject
    {
        public const int PortOffset = 280;
        public const int IsRunningOffset = 448;
        private Socket _socket;
        private Thread _thread;

        public NativeNetworkAudioSink(int channelCount, int samplingRate)
            : base(IsRunningOffset + 8)
        {
            ChannelCount = channelCount;
            SamplingRate = samplingRate;
        }

        public int ChannelCount { get; }
        public int SamplingRate { get; }

        /// <summary>
        /// Port 0 lets the system choose one when the sink starts; the chosen port is then
        /// reported.
        /// </summary>
        public int Port => *(int*)Member(PortOffset);

        public bool IsRunning => *Member(IsRunningOffset) != 0;

        public NativeSinkState State { get; private set; }

        protected override void OnSetMember(int offset, long value)
        {
            if (offset == PortOffset)
            {
                if (value < 0 || IPEndPoint.MaxPort < value)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                if (value != Port)
                {
                    // A running sink moves to the new port.
                    var isRunning = IsRunning;
                    Run(false);
                    SetPort((int)value);
                    Run(isRunning);
                }
            }
            else if (offset == IsRunningOffset)
            {
                Run(value != 0);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }
        }

        protected override void OnDestroy()
        {
            Run(false);
        }

        private void SetPort(int port)
        {
            if (port != Port)
            {
                *(int*)Member(PortOffset) = port;
                RaisePropertyChanged("Port");
            }
        }

        private void SetRunning(bool isRunning, NativeSinkState state)
        {
            if (isRunning != IsRunning)
            {
                *Member(IsRunningOffset) = (byte)(isRunning ? 1 : 0);
                RaisePropertyChanged("IsRunning");
            }

            if (state != State)
            {
                State = state;
                RaisePropertyChanged("State");
            }
        }

        /// <summary>
        /// A port that cannot be bound leaves the sink stopped in the Failed state.
        /// </summary>
        private void Run(bool isRunning)
        {
            if (isRunning && _socket == null)
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    socket.Bind(new IPEndPoint(IPAddress.Any, Port));
                }
                catch (SocketException)
                {
                    socket.Dispose();
                    SetRunning(false, NativeSinkState.Failed);
                    return;
                }

                _socket = socket;
                SetPort(((IPEndPoint)socket.LocalEndPoint).Port);
                _thread = new Thread(() => Receive(socket)) { IsBackground = true, Name = "Network Audio Sink" };
                _thread.Start();
                SetRunning(true, NativeSinkState.Running);
            }
            else if (!isRunning && _socket != null)
            {
                // Closing the socket ends the blocked receive.
                _socket.Dispose();
                if (Thread.CurrentThread != _thread)
                {
                    _thread.Join();
                }

                _socket = null;
                SetRunning(false, NativeSinkState.Stopped);
            }
        }

        private void Receive(Socket socket)
        {
            var datagram = new byte[65536];
            var samples = (float*)Marshal.AllocHGlobal(datagram.Length);
            try
            {
                while (true)
                {
                    var length = socket.Receive(datagram);
                    var sampleCount = length / sizeof(float) / ChannelCount;
                    for (var i = 0; i < sampleCount * ChannelCount; i++)
                    {
                        samples[i] = BinaryPrimitives.ReadSingleLittleEndian(datagram.AsSpan(i * sizeof(float)));
                    }

                    if (0 < sampleCount)
                    {
                        Raise("SampleDataReceived", new SampleBlock(ChannelCount, SamplingRate, sampleCount, (IntPtr)samples, DateTime.Now));
                    }
                }
            }
            catch (Exception exception) when (exception is SocketException || exception is ObjectDisposedException)
            {
            }
            finally
            {
                Marshal.FreeHGlobal((IntPtr)samples);
            }
        }
    }
}
