// Stand-in for the video encoder of Gazelle's native media core (not in the repository). It writes
// a plain Gazelle video file (".gzv"), all numbers little-endian:
//   header: the 4 ASCII bytes "GZV1", int32 frame width, int32 frame height, float64 frame rate;
//   then per frame: int64 timestamp (DateTime ticks), and width * height Bgr32 pixels (4 bytes
//   each: blue, green, red, unused), row after row from the top, with no padding.
// VideoFileReader reads it back for SynchronousMediaPlayer.
using System;
using System.IO;
using System.Text;

namespace GazelleCore
{
    public sealed class VideoFileWriter : IDisposable
    {
        internal const string Magic = "GZV1";
        internal const int HeaderSize = 20;
        private readonly BinaryWriter _writer;
        private readonly int _rowSize;
        private readonly int _frameHeight;

        public VideoFileWriter(string fileName, int frameWidth, int frameHeight, double frameRate)
        {
            if (frameWidth <= 0 || frameHeight <= 0 || !(0 < frameRate))
            {
                throw new ArgumentException("The frame size and rate must be positive.");
            }

            _rowSize = frameWidth * 4;
            _frameHeight = frameHeight;
            _writer = new BinaryWriter(File.Create(fileName));
            _writer.Write(Encoding.ASCII.GetBytes(Magic));
            _writer.Write(frameWidth);
            _writer.Write(frameHeight);
            _writer.Write(frameRate);
        }

        /// <summary>
        /// Writes one Bgr32 frame of the writer's size, whose rows start frameStride bytes apart.
        /// </summary>
        public void WriteFrame(byte[] frameData, int frameStride, DateTime timestamp)
        {
            if (frameStride < _rowSize || frameData.Length < frameStride * (_frameHeight - 1) + _rowSize)
            {
                throw new ArgumentException("The frame does not have the size of the file's frames.", nameof(frameData));
            }

            _writer.Write(timestamp.Ticks);
            for (var y = 0; y < _frameHeight; y++)
            {
                _writer.Write(frameData, y * frameStride, _rowSize);
            }
        }

        public void Dispose()
        {
            _writer.Dispose();
        }
    }

    /// <summary>
    /// Reads a file that VideoFileWriter wrote, frame by frame.
    /// </summary>
    public sealed class VideoFileReader : IDisposable
    {
        private readonly BinaryReader _reader;

        public VideoFileReader(string fileName)
        {
            _reader = new BinaryReader(File.OpenRead(fileName));
            try
            {
                if (Encoding.ASCII.GetString(_reader.ReadBytes(VideoFileWriter.Magic.Length)) != VideoFileWriter.Magic)
                {
                    throw new InvalidDataException("The file is not a Gazelle video file.");
                }

                FrameWidth = _reader.ReadInt32();
                FrameHeight = _reader.ReadInt32();
                FrameRate = _reader.ReadDouble();
            }
            catch
            {
                _reader.Dispose();
                throw;
            }
        }

        public int FrameWidth { get; }
        public int FrameHeight { get; }
        public double FrameRate { get; }
        public int FrameStride => FrameWidth * 4;

        public long FrameCount => (_reader.BaseStream.Length - VideoFileWriter.HeaderSize) / FrameSize;

        /// <summary>
        /// The index of the next frame to read.
        /// </summary>
        public long FrameIndex
        {
            get => (_reader.BaseStream.Position - VideoFileWriter.HeaderSize) / FrameSize;
            set => _reader.BaseStream.Position = VideoFileWriter.HeaderSize + Math.Clamp(value, 0, FrameCount) * FrameSize;
        }

        private long FrameSize => 8L + FrameStride * FrameHeight;

        /// <summary>
        /// Reads the next frame into frameData (FrameStride times FrameHeight bytes) and returns its
        /// timestamp; false after the last frame.
        /// </summary>
        public bool ReadFrame(byte[] frameData, out DateTime timestamp)
        {
            timestamp = default;
            if (FrameCount <= FrameIndex)
            {
                return false;
            }

            timestamp = new DateTime(_reader.ReadInt64());
            _reader.BaseStream.ReadExactly(frameData, 0, FrameStride * FrameHeight);
            return true;
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
