// Stand-in for Gazette's ViewModelBase (the MVVM library is not in the repository).
using System;

namespace Gazette.ComponentModel
{
    /// <summary>
    /// A view model asks its view for a service (a dialog, a window) by raising a request; the
    /// view that subscribed answers it with a response.
    /// </summary>
    public abstract class ViewModelBase : BindableBase
    {
        public event EventHandler<ServiceRequestedEventArgs> ServiceRequested;

        /// <summary>
        /// Returns the view's response, or null when no view answers.
        /// </summary>
        protected object RaiseServiceRequested(object request)
        {
            var e = new ServiceRequestedEventArgs(request);
            ServiceRequested?.Invoke(this, e);
            return e.Response;
        }
    }

    public class ServiceRequestedEventArgs : EventArgs
    {
        public object Request { get; }

        public object Response { get; set; }

        public ServiceRequestedEventArgs(object request)
        {
            Request = request;
        }
    }
}
