using System;
using System.IO;
using System.Threading;
using Gazette.ComponentModel;
using GazelleCore;

namespace Gazelle.Clr
{
    /// <summary>
    /// Plays a file in real time on its own thread; the two players share opening, playing,
    /// rewinding and the end of the file. It names no WPF type, so MediaPlayer loads without WPF.
    /// </summary>
    public abstract class MediaPlayerBase : BindableBase, IDisposable
    {
        private readonly object _lock = new object();
        private string _fileName;
        private string _openedFileName;
        private bool _isPlaying;
        private bool _isEndOfFile;
        private Worker _worker;

        public string FileName
        {
            get { return _fileName; }
            set { SetProperty(ref _fileName, value); }
        }

        /// <summary>
        /// Setting true opens FileName at once, anew when another file is open; a file that cannot
        /// be read leaves the player closed.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return _openedFileName != null;
            }
            set
            {
                if (value ? _openedFileName == FileName : _openedFileName == null)
                {
                    return;
                }

                Close();
                if (value)
                {
                    try
                    {
                        lock (_lock)
                        {
                            OpenFile(FileName);
                        }
                    }
                    catch (Exception exception) when (exception is IOException || exception is InvalidDataException || exception is FormatException || exception is UnauthorizedAccessException || exception is ArgumentException)
                    {
                        return;
                    }

                    _openedFileName = FileName;
                    RaisePropertyChanged(nameof(IsOpened));
                    OnFormatChanged();
                }
            }
        }

        /// <summary>
        /// Only an open player plays; it stops by itself at the end of the file.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                if (SetProperty(ref _isPlaying, value && IsOpened))
                {
                    var worker = Interlocked.Exchange(ref _worker, _isPlaying ? new Worker(GetType().Name, Play) : null);
                    worker?.Stop();
                    OnIsPlayingChanged();
                }
            }
        }

        /// <summary>
        /// The time in the file in seconds; setting it (0 rewinds) also clears IsEndOfFile.
        /// </summary>
        public double Position
        {
            get
            {
                lock (_lock)
                {
                    return IsOpened ? FilePosition : 0;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (IsOpened)
                    {
                        FilePosition = value;
                    }
                }

                IsEndOfFile = false;
            }
        }

        public bool IsEndOfFile
        {
            get { return _isEndOfFile; }
            private set { SetProperty(ref _isEndOfFile, value); }
        }

        public override void Dispose()
        {
            Close();
        }

        protected abstract double FilePosition { get; set; }

        protected abstract void OpenFile(string fileName);

        protected abstract void CloseFile();

        /// <summary>
        /// Raises the changes of the file's format after it was opened or closed.
        /// </summary>
        protected abstract void OnFormatChanged();

        protected virtual void OnIsPlayingChanged()
        {
        }

        /// <summary>
        /// Reads the next block or frame into the player's buffers and returns how long it lasts,
        /// or null at the end of the file. Runs under the player's lock on the playing thread.
        /// </summary>
        protected abstract TimeSpan? ReadNext();

        /// <summary>
        /// Raises the event for what ReadNext read, outside the lock.
        /// </summary>
        protected abstract void RaiseNext();

        private void Close()
        {
            IsPlaying = false;
            if (IsOpened)
            {
                lock (_lock)
                {
                    CloseFile();
                    _openedFileName = null;
                }

                IsEndOfFile = false;
                RaisePropertyChanged(nameof(IsOpened));
                OnFormatChanged();
            }
        }

        private TimeSpan Play()
        {
            TimeSpan? duration;
            lock (_lock)
            {
                duration = IsOpened ? ReadNext() : null;
            }

            if (duration == null)
            {
                IsPlaying = false;
                IsEndOfFile = true;
                return TimeSpan.Zero;
            }

            RaiseNext();
            return duration.Value;
        }
    }
}
