// Stand-in for the audio endpoint enumerator of Gazelle's native media core (not in the
// repository): each enumerator makes its own objects for the machine's fixed endpoints, two render
// and two capture endpoints, with the same ids every time.
using System.Collections.Generic;

namespace GazelleCore
{
    public enum AudioDeviceRole
    {
        Console,
        Multimedia,
        Communications,
    }

    public sealed class NativeAudioDeviceEnumerator : NativeObject
    {
        private readonly NativeAudioDevice[] _renderDevices;
        private readonly NativeAudioDevice[] _captureDevices;

        public NativeAudioDeviceEnumerator()
            : base(8)
        {
            _renderDevices = new[]
            {
                new NativeAudioDevice("render:speakers", "Speakers", 2, 48000, 0),
                new NativeAudioDevice("render:headset", "Headset Earphone", 2, 48000, 0),
            };
            _captureDevices = new[]
            {
                new NativeAudioDevice("capture:microphone", "Microphone", 1, 48000, 440),
                new NativeAudioDevice("capture:headset", "Headset Microphone", 1, 16000, 880),
            };
        }

        /// <summary>
        /// The addresses of the render endpoints, which live while this enumerator or another
        /// holder keeps a reference.
        /// </summary>
        public IReadOnlyList<long> RenderDevices => System.Array.ConvertAll(_renderDevices, d => d.Address);

        public IReadOnlyList<long> CaptureDevices => System.Array.ConvertAll(_captureDevices, d => d.Address);

        /// <summary>
        /// Communications go to the headset, everything else to the first endpoint.
        /// </summary>
        public long GetDefaultDevice(bool isCapture, AudioDeviceRole role)
        {
            var devices = isCapture ? _captureDevices : _renderDevices;
            return devices[role == AudioDeviceRole.Communications ? 1 : 0].Address;
        }

        protected override void OnSetMember(int offset, long value)
        {
            throw new System.ArgumentOutOfRangeException(nameof(offset));
        }

        protected override void OnDestroy()
        {
            foreach (var device in _renderDevices)
            {
                device.Release();
            }

            foreach (var device in _captureDevices)
            {
                device.Release();
            }
        }
    }
}
