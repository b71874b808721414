using System.Windows;
using Draridex.GazeTracking.ViewModels;
using Gazette.Windows.Interactivity;

namespace Draridex.GazeTracking.Views
{
    /// <summary>
    /// SettingsWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Loads the XAML, which declares the view model and the settings it edits.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();

            // The window answers the view model's select folder request. Once it is closed, the
            // view model lets go of the logic, so the logic no longer holds the closed window.
            var viewModel = (SettingsWindowViewModel)DataContext;
            ViewServices.Attach(this, viewModel);
            Closed += (sender, e) => viewModel.Logic = null;
        }
    }
}
