using System.Windows.Controls;
using System.Windows.Input;
using Draridex.GazeTracking.ViewModels;
using Gazette.Windows.Interactivity;

namespace Draridex.GazeTracking.Views
{
    public partial class CalibrationPage : Page
    {
        public CalibrationPage()
        {
            InitializeComponent();

            // The view model is declared in the XAML. The Grid of the calibration image hands its
            // mouse events to the view model's commands, which take the positions in that Grid, and
            // holds the mouse while the left button is down, so the release always arrives;
            // Esc cancels the calibration, so the page takes the keyboard focus when it shows.
            var viewModel = (CalibrationPageViewModel)DataContext;
            _view.MouseEnter += (sender, e) => ViewServices.Execute(viewModel.ViewMouseEnterCommand, e);
            _view.MouseLeave += (sender, e) => ViewServices.Execute(viewModel.ViewMouseLeaveCommand, e);
            _view.MouseLeftButtonDown += (sender, e) =>
            {
                _view.CaptureMouse();
                ViewServices.Execute(viewModel.ViewMouseLeftButtonDownCommand, e);
            };
            _view.MouseLeftButtonUp += (sender, e) =>
            {
                ViewServices.Execute(viewModel.ViewMouseLeftButtonUpCommand, e);
                _view.ReleaseMouseCapture();
            };
            _view.MouseMove += (sender, e) => ViewServices.Execute(viewModel.ViewMouseMoveCommand, e);
            _view.MouseWheel += (sender, e) => ViewServices.Execute(viewModel.ViewMouseWheelCommand, e);
            Loaded += (sender, e) => Focus();
            KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    ViewServices.Execute(viewModel.CancelCommand, e);
                }
            };
            // Leaving the page hides the marker first, so the main window gets its cursor back even
            // when the page goes while the mouse is over the image.
            Unloaded += (sender, e) =>
            {
                ViewServices.Execute(viewModel.ViewMouseLeaveCommand, null);
                ViewServices.Execute(viewModel.PageUnloadedCommand, e);
            };
        }
    }
}
