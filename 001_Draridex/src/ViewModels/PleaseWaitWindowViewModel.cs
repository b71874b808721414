using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Gazette.ComponentModel;
using Gazette.Windows.Input;
using Gazette.Windows.Interactivity;

namespace Draridex.ViewModels
{
    /// <summary>
    /// View model for a modal busy window: it stays open until Task completes, then asks the view
    /// to hide it.
    /// </summary>
    public class PleaseWaitWindowViewModel : ViewModelBase
    {
        private string _title;
        private string _comment;
        private Task _task;
        private readonly RelayCommand<RoutedEventArgs> _windowOnLoadedCommand;
        private readonly RelayCommand<CancelEventArgs> _windowOnClosingCommand;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string Comment
        {
            get { return _comment; }
            set { SetProperty(ref _comment, value); }
        }

        public Task Task
        {
            get { return _task; }
            set { SetProperty(ref _task, value); }
        }

        public ICommand WindowOnLoadedCommand
        {
            get { return _windowOnLoadedCommand; }
        }
        
        public ICommand WindowOnClosingCommand
        {
            get { return _windowOnClosingCommand; }
        }

        public PleaseWaitWindowViewModel()
        {
            _windowOnLoadedCommand = new RelayCommand<RoutedEventArgs>(WindowOnLoadedCommandOnExecute);
            _windowOnClosingCommand = new RelayCommand<CancelEventArgs>(WindowOnClosingCommandOnExecute);
        }

        /// <summary>
        /// Async void because it runs as a command handler; if Task is null, awaiting it throws a
        /// NullReferenceException here, so Task must be set before the window loads. A failure of
        /// Task is not thrown here: it stays on Task, where the owner of the window reads it.
        /// </summary>
        private async void WindowOnLoadedCommandOnExecute(RoutedEventArgs e)
        {
            await Task.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing | ConfigureAwaitOptions.ContinueOnCapturedContext);
            
            // Hide is requested only after the awaited work finishes, so the window stays visible
            // for the whole run.
            RaiseServiceRequested(new WindowManagementServiceRequest()
            {
                Action = WindowManagementAction.Hide
            });
        }
        
        private void WindowOnClosingCommandOnExecute(CancelEventArgs e)
        {
            // Closing is refused while the work is still running; a null Task or a finished one
            // lets the window close.
            if (Task is { IsCompleted: false })
            {
                e.Cancel = true;
            }
        }
    }
}
