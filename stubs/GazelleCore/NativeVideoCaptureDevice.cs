// Stand-in for the cameras of Gazelle's native media core (not in the repository): a camera with a
// few Bgr32 formats that, while it runs, computes a frame of its scene at the selected format's
// rate; an eye camera (a dark elliptical pupil moving slowly over a lighter eye) and a front camera
// (a scene with a moving square).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GazelleCore
{
    public sealed record NativeVideoFormat(int Width, int Height, double FrameRate)
    {
        public string Name => "Bgr32";
    }

    /// <summary>
    /// One Bgr32 frame; RawData is valid only during the callback and may be changed by it.
    /// </summary>
    public sealed record FrameBlock(int Width, int Height, int Stride, IntPtr RawData, DateTime Timestamp);

    public abstract unsafe class NativeVideoCaptureDevice : NativeObject
    {
        public const int CurrentFormatOffset = 608;
        public const int IsRunningOffset = 872;
        private Worker _worker;
        private uint* _frame;
        private DateTime _startTime = DateTime.Now;

        protected NativeVideoCaptureDevice(string id, string name, int brightness, params NativeVideoFormat[] formats)
            : base(IsRunningOffset + 8)
        {
            Id = id;
            Name = name;
            Brightness = brightness;
            Formats = formats;
            Properties = new Dictionary<string, double> { { "Brightness", brightness } };
        }

        /// <summary>
        /// Makes new objects for the machine's two cameras; the caller holds their first
        /// references.
        /// </summary>
        public static NativeVideoCaptureDevice[] Enumerate()
        {
            return new NativeVideoCaptureDevice[] { new EyeCamera(), new FrontCamera() };
        }

        public string Id { get; }
        public string Name { get; }
        public IReadOnlyList<NativeVideoFormat> Formats { get; }
        public IReadOnlyDictionary<string, double> Properties { get; }

        /// <summary>
        /// The index of the selected format in Formats; the first one until another is selected.
        /// </summary>
        public int CurrentFormat => (int)*(long*)Member(CurrentFormatOffset);

        public bool IsRunning => *Member(IsRunningOffset) != 0;

        protected int Brightness { get; }

        protected override void OnSetMember(int offset, long value)
        {
            if (offset == CurrentFormatOffset)
            {
                if (value < 0 || Formats.Count <= value)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                if (value != CurrentFormat)
                {
                    // A running camera goes on in the new format.
                    var isRunning = IsRunning;
                    Run(false);
                    *(long*)Member(CurrentFormatOffset) = value;
                    Run(isRunning);
                    RaisePropertyChanged("SelectedFormat");
                }
            }
            else if (offset == IsRunningOffset)
            {
                if ((value != 0) != IsRunning)
                {
                    Run(value != 0);
                    *Member(IsRunningOffset) = (byte)(value != 0 ? 1 : 0);
                    RaisePropertyChanged("IsRunning");
                }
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

        /// <summary>
        /// Draws the scene at the given time into a frame of width times height pixels, rows
        /// without padding.
        /// </summary>
        protected abstract void Draw(uint* pixels, int width, int height, double seconds);

        protected uint Gray(int level)
        {
            var value = (uint)Math.Clamp(level, 0, 255);
            return 0xFF000000u | value << 16 | value << 8 | value;
        }

        private void Run(bool isRunning)
        {
            if (isRunning && _worker == null)
            {
                var format = Formats[CurrentFormat];
                _frame = (uint*)Marshal.AllocHGlobal(format.Width * format.Height * 4);
                _worker = new Worker(Name, () => Capture(format));
            }
            else if (!isRunning && _worker != null)
            {
                _worker.Stop();
                _worker = null;
                Marshal.FreeHGlobal((IntPtr)_frame);
                _frame = null;
            }
        }

        private TimeSpan Capture(NativeVideoFormat format)
        {
            var timestamp = DateTime.Now;
            Draw(_frame, format.Width, format.Height, (timestamp - _startTime).TotalSeconds);
            Raise("FrameCaptured", new FrameBlock(format.Width, format.Height, format.Width * 4, (IntPtr)_frame, timestamp));
            return TimeSpan.FromSeconds(1 / format.FrameRate);
        }

        private sealed class EyeCamera : NativeVideoCaptureDevice
        {
            public EyeCamera()
                : base("video:eye", "Eye Camera", 190, new NativeVideoFormat(640, 480, 30), new NativeVideoFormat(320, 240, 30), new NativeVideoFormat(320, 240, 60))
            {
            }

            /// <summary>
            /// A light eye opening (sclera) on the skin, with an iris and its dark elliptical pupil
            /// moving along a slow Lissajous path.
            /// </summary>
            protected override void Draw(uint* pixels, int width, int height, double seconds)
            {
                double centerX = width / 2.0, centerY = height / 2.0;
                var pupilX = centerX + width * 0.2 * Math.Sin(seconds * 0.7);
                var pupilY = centerY + height * 0.12 * Math.Sin(seconds * 0.5);
                double pupilRadiusX = width * 0.06, pupilRadiusY = width * 0.05, irisRadius = width * 0.12;
                uint skin = Gray(Brightness), sclera = Gray(Brightness + 40), iris = Gray(Brightness - 80), pupil = Gray(20);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var color = skin;
                        var eyeX = (x - centerX) / (width * 0.42);
                        var eyeY = (y - centerY) / (height * 0.3);
                        if (eyeX * eyeX + eyeY * eyeY <= 1)
                        {
                            double dx = x - pupilX, dy = y - pupilY;
                            var pupilDistance = dx * dx / (pupilRadiusX * pupilRadiusX) + dy * dy / (pupilRadiusY * pupilRadiusY);
                            color = pupilDistance <= 1 ? pupil : dx * dx + dy * dy <= irisRadius * irisRadius ? iris : sclera;
                        }

                        pixels[y * width + x] = color;
                    }
                }
            }
        }

        private sealed class FrontCamera : NativeVideoCaptureDevice
        {
            public FrontCamera()
                : base("video:front", "Front Camera", 255, new NativeVideoFormat(640, 480, 30), new NativeVideoFormat(320, 240, 30))
            {
            }

            /// <summary>
            /// A colour gradient (red across, green down) with a white square going round.
            /// </summary>
            protected override void Draw(uint* pixels, int width, int height, double seconds)
            {
                var size = height / 6;
                var squareX = (int)(width / 2 + width / 3 * Math.Cos(seconds) - size / 2);
                var squareY = (int)(height / 2 + height / 3 * Math.Sin(seconds) - size / 2);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var inSquare = squareX <= x && x < squareX + size && squareY <= y && y < squareY + size;
                        pixels[y * width + x] = inSquare
                            ? Gray(Brightness)
                            : 0xFF000080u | (uint)(Brightness * x / width) << 16 | (uint)(Brightness * y / height) << 8;
                    }
                }
            }
        }
    }
}
