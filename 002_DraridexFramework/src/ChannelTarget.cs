using System;
using Gazette.ComponentModel;

namespace Draridex.Framework
{
    /// <summary>
    /// A named target that can be started and stopped.
    /// </summary>
    public abstract class ChannelTarget : BindableBase, IDisposable
    {
        private bool _isRunning;

        /// <summary>
        /// Gets the display name of this target.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the unique ID of this target.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Indicates whether or not the target is running.
        /// </summary>
        public bool IsRunning
        {
            get 
            {
                return _isRunning;
            }
            set
            {

                // Subclasses are told of the new state only when SetProperty returns true, not on
                // every assignment.
                if (SetProperty(ref _isRunning, value, "IsRunning")) {

                    OnIsRunningChanged(IsRunning);
                }
            }
        }

        /// <summary>
        /// Releases the resources held by this target.
        /// </summary>
        protected abstract void Dispose(bool isDisposing);

        public void Dispose()
        {
            Dispose(true);
            // Keeps the finalizer from calling Dispose(false) after an explicit Dispose has
            // already released everything.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when the running state of this target changes.
        /// </summary>
        protected abstract void OnIsRunningChanged(bool isRunning);

        protected ChannelTarget(string name, string id)
        {
            Name = name;
            Id = id;
        }

        ~ChannelTarget()
        {
            // Runs only if Dispose was never called, so overrides should release unmanaged
            // resources only here.
            Dispose(false);
        }
    }
}
