using System.Windows;
using System.Windows.Threading;
using Draridex.DataModels;
using Draridex.ViewModels;
using Draridex.Views;

namespace Draridex
{
    /// <summary>
    /// The program's start: the one MainDataModel and its logics go into the resources, where the
    /// pages find them; the device targets are enumerated behind the please-wait window, then the
    /// main window opens. The program ends when the main window closes.
    /// </summary>
    public partial class App : Application
    {
        private MainDataModel _mainDataModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Created after the Application exists: channels take its dispatcher.
            _mainDataModel = new MainDataModel();
            Resources["MainDataModel"] = _mainDataModel;
            foreach (var logic in _mainDataModel.Logics)
            {
                Resources[logic.GetType()] = logic;
            }

            var pleaseWaitWindow = new PleaseWaitWindow();
            var pleaseWaitWindowViewModel = (PleaseWaitWindowViewModel)pleaseWaitWindow.DataContext;
            pleaseWaitWindowViewModel.Title = Draridex.Properties.Resources.PleaseWaitMessage;
            pleaseWaitWindowViewModel.Comment = Draridex.Properties.Resources.SearchingDevicesMessage;
            pleaseWaitWindowViewModel.Task = _mainDataModel.InitializeChannelTargetsAsync();
            // Returns when the view model hides the window after the task. The please-wait window
            // was the first main window: it closes only once the real one has taken its place. A
            // failed task is reported here and ends the program, without the main window.
            pleaseWaitWindow.ShowDialog();
            if (pleaseWaitWindowViewModel.Task.IsCompletedSuccessfully)
            {
                MainWindow = new MainWindow();
                MainWindow.Show();
            }
            else
            {
                MessageBox.Show(pleaseWaitWindowViewModel.Task.Exception.GetBaseException().Message, Draridex.Properties.Resources.ErrorMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
            }

            pleaseWaitWindow.Close();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _mainDataModel?.Dispose();
            base.OnExit(e);
        }

        private void AppOnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, Draridex.Properties.Resources.ErrorMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
            Shutdown(1);
        }
    }
}
