using System.Windows;
using System.Windows.Controls;
using Draridex.GazeTracking.ViewModels;
using Gazette.Windows.Interactivity;

namespace Draridex.GazeTracking.Views
{
    /// <summary>
    /// GazeTrackingPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GazeTrackingPage : Page
    {
        /// <summary>
        /// Loads the XAML, which overlays both camera views in one Grid.
        /// </summary>
        public GazeTrackingPage()
        {
            InitializeComponent();

            // The view model is declared in the XAML. The page answers its requests (the open
            // file dialog, the settings window) and hands its events to its commands: a double
            // click on the eye view edits the ROI, a Ctrl+right click on the front view adjusts
            // the gaze position.
            var viewModel = (GazeTrackingPageViewModel)DataContext;
            ViewServices.Attach(this, viewModel);
            Unloaded += (sender, e) => ViewServices.Execute(viewModel.PageUnloadedCommand, e);
            _eyeCameraView.MouseDoubleClick += (sender, e) => ViewServices.Execute(viewModel.EditEyeCameraRoiCommand, e);
            _frontCameraView.PositionAdjust += (sender, e) => ViewServices.Execute(viewModel.AdjustGazePositionCommand, e);
        }
    }
}
