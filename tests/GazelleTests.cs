/*
 * Tests of the Gazelle.Clr audio types that run against real devices, temporary files and loopback
 * UDP: a capture device from an enumerator, a media player reading a generated WAV file, and a
 * network sink. Event handlers signal a ManualResetEventSlim, and the test thread waits on it. The
 * capture test needs a default console capture device and exactly two render devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gazelle.Clr;
using NAudio.Wave;
using Xunit;

namespace Draridex.Tests
{
    public class GazelleTests
    {
        /// <summary>
        /// Upper bound for every wait on an event, so a missing event makes Wait return false and
        /// fails the assert instead of hanging the test.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        [Fact]
        public void ListedCaptureDeviceDeliversSamplesWhileRunningAfterItsEnumeratorIsGone()
        {
            var enumerator = new AudioDeviceEnumerator();
            var device = enumerator.DefaultConsoleCaptureDevice;
            Assert.Contains(device, enumerator.CaptureDevices);
            Assert.Equal(2, enumerator.RenderDevices.Count);
            // The enumerator is disposed before the device is used, so the rest of the test checks
            // that the device works on its own.
            enumerator.Dispose();

            using (device)
            {
                var blocks = new List<AudioSampleDataEventArgs>();
                var received = new ManualResetEventSlim();
                var changes = new List<string>();
                // The list is locked because the handler may run on another thread; received is
                // set on the first block.
                device.SampleDataReceived += (sender, e) => { lock (blocks) { blocks.Add(e); } received.Set(); };
                device.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

                device.IsRunning = true;
                Assert.True(device.IsRunning);
                // Starting the device must raise exactly one PropertyChanged, named IsRunning.
                Assert.Equal(new[] { "IsRunning" }, changes);
                Assert.True(received.Wait(Timeout));
                device.IsRunning = false;
                Assert.False(device.IsRunning);

                var block = blocks[0];
                Assert.Equal(device.ChannelCount, block.ChannelCount);
                Assert.Equal(device.SamplingRate, block.SamplingRate);
                // Samples are interleaved, so 2 channels of 480 samples each give 960 floats.
                Assert.Equal(block.SampleCount * block.ChannelCount, block.Samples.Length);
                // A non-zero value shows real data arrived rather than an empty buffer.
                Assert.Contains(block.Samples, sample => sample != 0);
                // If the count is unchanged after 50 ms, no blocks were delivered after stopping.
                var count = blocks.Count;
                Thread.Sleep(50);
                Assert.Equal(count, blocks.Count);
            }
        }

        [Fact]
        public void MediaPlayerPlaysWavToItsEndAndRewinds()
        {
            var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            // A repeating ramp 0, 0.01 … 0.99 of 1600 floats: 800 stereo frames, or 0.1 s at 8000
            // Hz.
            var written = Enumerable.Range(0, 1600).Select(i => (i % 100) / 100f).ToArray();
            // Float format keeps the written values unchanged, so played can be compared with
            // written exactly.
            using (var writer = new WaveFileWriter(fileName, WaveFormat.CreateIeeeFloatWaveFormat(8000, 2)))
            {
                writer.WriteSamples(written, 0, written.Length);
            }

            try
            {
                using var player = new MediaPlayer { FileName = fileName };
                var played = new List<float>();
                var ended = new ManualResetEventSlim();
                player.SampleDataArrived += (sender, e) => played.AddRange(e.Samples);
                player.PropertyChanged += (sender, e) =>
                {
                    // Only the change to true counts, so resetting Position later does not signal.
                    if (e.PropertyName == nameof(MediaPlayer.IsEndOfFile) && player.IsEndOfFile)
                    {
                        ended.Set();
                    }
                };

                player.IsOpened = true;
                Assert.True(player.IsOpened);
                Assert.Equal(2, player.AudioChannelCount);
                Assert.Equal(8000, player.AudioSamplingRate);
                // The second pass checks that setting Position to 0 replays every sample after the
                // end was reached.
                for (var pass = 0; pass < 2; pass++)
                {
                    ended.Reset();
                    played.Clear();
                    player.IsPlaying = true;
                    Assert.True(ended.Wait(Timeout));
                    Assert.False(player.IsPlaying);
                    Assert.Equal(written, played);
                    player.Position = 0;
                    Assert.False(player.IsEndOfFile);
                }
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void MediaPlayerLeavesAFileThatIsNoWavClosed()
        {
            var fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, "no audio");
            try
            {
                using var player = new MediaPlayer { FileName = fileName };
                player.IsOpened = true;
                // A file with no valid audio leaves the player closed, with no channels reported.
                Assert.False(player.IsOpened);
                Assert.Equal(0, player.AudioChannelCount);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void NetworkAudioSinkTurnsDatagramsOnItsPortIntoSamples()
        {
            // No port is set here, so the test sends to whatever sink.Port reports after starting.
            using var sink = new NetworkAudioSink(2, 48000);
            float[] received = null;
            var arrived = new ManualResetEventSlim();
            // The samples are copied before signalling so the test compares its own array.
            sink.SampleDataReceived += (sender, e) => { received = (float[])e.Samples.Clone(); arrived.Set(); };
            sink.IsRunning = true;
            Assert.True(sink.IsRunning);
            Assert.Equal(NetworkSinkServiceState.Running, sink.State);

            var samples = new[] { 0.5f, -0.5f, 0.25f, -0.25f };
            // Four little-endian floats of 4 bytes each make a 16-byte datagram.
            var datagram = new byte[samples.Length * sizeof(float)];
            for (var i = 0; i < samples.Length; i++)
            {
                System.Buffers.Binary.BinaryPrimitives.WriteSingleLittleEndian(datagram.AsSpan(i * sizeof(float)), samples[i]);
            }

            using var client = new UdpClient();
            client.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, sink.Port));
            Assert.True(arrived.Wait(Timeout));
            Assert.Equal(samples, received);
        }

        [Fact]
        public void NetworkAudioSinkOnATakenPortStaysStoppedAndFailed()
        {
            // Port 0 lets the system pick a free port, which other then holds so the sink's bind
            // conflicts.
            using var other = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            var takenPort = ((IPEndPoint)other.Client.LocalEndPoint).Port;
            using var sink = new NetworkAudioSink(1, 16000);
            sink.Port = takenPort;
            Assert.Equal(takenPort, sink.Port);

            sink.IsRunning = true;
            // A failed bind leaves the sink stopped and in the Failed state without throwing.
            Assert.False(sink.IsRunning);
            Assert.Equal(NetworkSinkServiceState.Failed, sink.State);
        }
    }
}
