/*
 * A WPF view model for a calibration page that mirrors state from a GazeTrackingLogic instance and
 * turns mouse input over the view into calls on that logic. Assigning Logic copies the logic's
 * current camera image, marker, marker size and calibration flags into local properties, then
 * subscribes to its PropertyChanged; each named change is routed through a LogicOn...Changed
 * helper into the matching private setter. The mouse commands move a marker that follows the
 * pointer and hides the system cursor while it is shown, start calibration at the pressed point,
 * stop it on release, and resize the marker with the wheel. Every command can execute only while
 * Logic is non-null, and unloading the page sets Logic to null, which detaches from the logic and
 * resets the mirrored state.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Draridex.GazeTracking.DataModels;
using Gazette.ComponentModel;
using Gazette.Windows.Input;

namespace Draridex.GazeTracking.ViewModels
{
    /// <summary>
    /// Setters go through SetProperty from ViewModelBase, and Logic and IsMarkerVisible run their
    /// side effects only when that call returns true.
    /// </summary>
    public class CalibrationPageViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The source of all mirrored state. Null means detached, and every command's CanExecute
        /// checks only this field.
        /// </summary>
        private GazeTrackingLogic _logic;
        /// <summary>
        /// _marker, _markerSize, _frontCameraImage, _isCalibrationPointFound, _isCalibrating and
        /// _calibrationProgress are copies of the logic's values and are written only through the
        /// LogicOn...Changed helpers.
        /// </summary>
        private WriteableBitmap _marker;
        private int _markerSize;
        /// <summary>
        /// Besides driving the marker's visibility, changes to this value switch the main window's
        /// cursor.
        /// </summary>
        private bool _isMarkerVisible;
        /// <summary>
        /// The marker position is in the coordinates of the Grid found under the pointer. Mouse
        /// moves set it only while calibration is not running, though the public setters also
        /// accept values from bindings.
        /// </summary>
        private double _markerPositionX;
        private double _markerPositionY;
        private WriteableBitmap _frontCameraImage;
        private bool _isCalibrationPointFound;
        private bool _isCalibrating;
        private double _calibrationProgress;
        /// <summary>
        /// These commands are built once in the constructor. The Logic setter raises
        /// CanExecuteChanged on each of them because their enablement depends on Logic alone.
        /// </summary>
        private RelayCommand<RoutedEventArgs> _pageUnloadedCommand;
        private RelayCommand<MouseEventArgs> _viewMouseEnterCommand;
        private RelayCommand<MouseEventArgs> _viewMouseLeaveCommand;
        private RelayCommand<MouseButtonEventArgs> _viewMouseLeftButtonDownCommand;
        private RelayCommand<MouseButtonEventArgs> _viewMouseLeftButtonUpCommand;
        private RelayCommand<MouseEventArgs> _viewMouseMoveCommand;
        private RelayCommand<MouseWheelEventArgs> _viewMouseWheelCommand;
        private RelayCommand _cancelCommand;

        #endregion

        #region Properties

        public GazeTrackingLogic Logic
        {
            get
            {
                return _logic;
            }
            set
            {
                // The old instance is captured before SetProperty overwrites the field, so it can
                // still be unsubscribed and reset afterwards.
                var previousLogic = Logic;

                if (SetProperty(ref _logic, value))
                {
                    if (previousLogic != null)
                    {
                        // Detaching stops the old logic from pushing values into this view model.
                        // The six calls after it then reset the mirrored properties to defaults:
                        // progress 0.0, both flags false, size 0, and marker and image null.
                        previousLogic.PropertyChanged -= LogicOnPropertyChanged;
                        LogicOnCalibrationProgressChanged(0.0);
                        LogicOnIsCalibratingChanged(false);
                        LogicOnIsCalibrationPointFoundChanged(false);
                        LogicOnCalibrationMarkerSizeChanged(0);
                        LogicOnCalibrationMarkerChanged(null);
                        LogicOnFrontCameraImageChanged(null);
                    }

                    // Current values are copied before subscribing, so the view shows the new
                    // logic's state at once instead of waiting for its next change. When one logic
                    // replaces another, bindings briefly see the defaults set above before the new
                    // values arrive.
                    if (Logic != null)
                    {
                        LogicOnFrontCameraImageChanged(Logic.FrontCameraImage);
                        LogicOnCalibrationMarkerChanged(Logic.CalibrationMarker);
                        LogicOnCalibrationMarkerSizeChanged(Logic.CalibrationMarkerSize);
                        LogicOnIsCalibrationPointFoundChanged(Logic.IsCalibrationPointFound);
                        LogicOnIsCalibratingChanged(Logic.IsCalibrating);
                        LogicOnCalibrationProgressChanged(Logic.CalibrationProgress);

                        Logic.PropertyChanged += LogicOnPropertyChanged;
                    }

                    // CanExecute depends only on Logic, so every command is re-queried whenever
                    // Logic changes, including when it becomes null on unload.
                    _pageUnloadedCommand.RaiseCanExecuteChanged();
                    _viewMouseEnterCommand.RaiseCanExecuteChanged();
                    _viewMouseLeaveCommand.RaiseCanExecuteChanged();
                    _viewMouseLeftButtonDownCommand.RaiseCanExecuteChanged();
                    _viewMouseLeftButtonUpCommand.RaiseCanExecuteChanged();
                    _viewMouseMoveCommand.RaiseCanExecuteChanged();
                    _viewMouseWheelCommand.RaiseCanExecuteChanged();
                    _cancelCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public WriteableBitmap Marker
        {
            get
            {
                return _marker;
            }
            private set
            {
                SetProperty(ref _marker, value);
            }
        }

        public int MarkerSize
        {
            get
            {
                return _markerSize;
            }
            private set
            {
                SetProperty(ref _markerSize, value);
            }
        }

        public bool IsMarkerVisible
        {
            get
            {
                return _isMarkerVisible;
            }
            set
            {
                if (SetProperty(ref _isMarkerVisible, value))
                {
                    // The system pointer is hidden while the marker is shown, so the marker takes
                    // its place. This targets Application.Current.MainWindow, so it affects the
                    // whole main window and not just this page, and it runs only when the value
                    // actually changes.
                    System.Windows.Application.Current.MainWindow.Cursor = IsMarkerVisible ? Cursors.None : Cursors.Arrow;
                }
            }
        }

        public double MarkerPositionX
        {
            get
            {
                return _markerPositionX;
            }
            set
            {
                SetProperty(ref _markerPositionX, value);
            }
        }

        public double MarkerPositionY
        {
            get
            {
                return _markerPositionY;
            }
            set
            {
                SetProperty(ref _markerPositionY, value);
            }
        }

        public WriteableBitmap FrontCameraImage
        {
            get
            {
                return _frontCameraImage;
            }
            private set
            {
                SetProperty(ref _frontCameraImage, value);
            }
        }

        public bool IsCalibrationPointFound
        {
            get
            {
                return _isCalibrationPointFound;
            }
            private set
            {
                SetProperty(ref _isCalibrationPointFound, value);
            }
        }

        public bool IsCalibrating
        {
            get
            {
                return _isCalibrating;
            }
            private set
            {
                SetProperty(ref _isCalibrating, value);
            }
        }

        public double CalibrationProgress
        {
            get
            {
                return _calibrationProgress;
            }
            private set
            {
                SetProperty(ref _calibrationProgress, value);
            }
        }

        public ICommand PageUnloadedCommand
        {
            get
            {
                return _pageUnloadedCommand;
            }
        }

        public ICommand ViewMouseEnterCommand
        {
            get
            {
                return _viewMouseEnterCommand;
            }
        }

        public ICommand ViewMouseLeaveCommand
        {
            get
            {
                return _viewMouseLeaveCommand;
            }
        }

        public ICommand ViewMouseLeftButtonDownCommand
        {
            get
            {
                return _viewMouseLeftButtonDownCommand;
            }
        }

        public ICommand ViewMouseLeftButtonUpCommand
        {
            get
            {
                return _viewMouseLeftButtonUpCommand;
            }
        }

        public ICommand ViewMouseMoveCommand
        {
            get
            {
                return _viewMouseMoveCommand;
            }
        }

        public ICommand ViewMouseWheelCommand
        {
            get
            {
                return _viewMouseWheelCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The commands must exist before Logic is ever assigned, because the Logic setter calls
        /// RaiseCanExecuteChanged on each command field without a null check.
        /// </summary>
        public CalibrationPageViewModel()
        {
            _pageUnloadedCommand = new RelayCommand<RoutedEventArgs>(PageUnloadedCommandOnExecute, PageUnloadedCommandOnCanExecute);
            _viewMouseEnterCommand = new RelayCommand<MouseEventArgs>(ViewMouseEnterCommandOnExecute, ViewMouseEnterCommandOnCanExecute);
            _viewMouseLeaveCommand = new RelayCommand<MouseEventArgs>(ViewMouseLeaveCommandOnExecute, ViewMouseLeaveCommandOnCanExecute);
            _viewMouseLeftButtonDownCommand = new RelayCommand<MouseButtonEventArgs>(ViewMouseLeftButtonDownCommandOnExecute, ViewMouseLeftButtonDownCommandOnCanExecute);
            _viewMouseLeftButtonUpCommand = new RelayCommand<MouseButtonEventArgs>(ViewMouseLeftButtonUpCommandOnExecute, ViewMouseLeftButtonUpCommandOnCanExecute);
            _viewMouseMoveCommand = new RelayCommand<MouseEventArgs>(ViewMouseMoveCommandOnExecute, ViewMouseMoveCommandOnCanExecute);
            _viewMouseWheelCommand = new RelayCommand<MouseWheelEventArgs>(ViewMouseWheelCommandOnExecute, ViewMouseWheelCommandOnCanExecute);
            _cancelCommand = new RelayCommand(CancelCommandOnExecute, CancelCommandOnCanExecute);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Notifications whose sender is not a GazeTrackingLogic are ignored, and so is any
        /// property name not listed below. The case strings must match the logic's property names
        /// exactly, or that value silently stops updating.
        /// </summary>
        private void LogicOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var logic = sender as GazeTrackingLogic;
            
            if (logic != null)
            {
                switch (e.PropertyName)
                {
                    case "FrontCameraImage":
                        LogicOnFrontCameraImageChanged(logic.FrontCameraImage);
                        break;

                    case "CalibrationMarker":
                        LogicOnCalibrationMarkerChanged(logic.CalibrationMarker);
                        break;

                    case "CalibrationMarkerSize":
                        LogicOnCalibrationMarkerSizeChanged(logic.CalibrationMarkerSize);
                        break;

                    case "IsCalibrationPointFound":
                        LogicOnIsCalibrationPointFoundChanged(logic.IsCalibrationPointFound);
                        break;

                    case "IsCalibrating":
                        LogicOnIsCalibratingChanged(logic.IsCalibrating);
                        break;

                    case "CalibrationProgress":
                        LogicOnCalibrationProgressChanged(logic.CalibrationProgress);
                        break;

                }
            }
        }

        /// <summary>
        /// These helpers are the single path for both the initial sync in the Logic setter and the
        /// later change notifications.
        /// </summary>
        private void LogicOnFrontCameraImageChanged(WriteableBitmap frontCameraImage)
        {
            FrontCameraImage = frontCameraImage;
        }

        private void LogicOnCalibrationMarkerChanged(WriteableBitmap calibrationMarker)
        {
            Marker = calibrationMarker;
        }

        private void LogicOnCalibrationMarkerSizeChanged(int calibrationMarkerSize)
        {
            MarkerSize = calibrationMarkerSize;
        }

        private void LogicOnIsCalibrationPointFoundChanged(bool isCalibrationPointFound)
        {
            IsCalibrationPointFound = isCalibrationPointFound;
        }

        private void LogicOnIsCalibratingChanged(bool isCalibrating)
        {
            IsCalibrating = isCalibrating;
        }

        private void LogicOnCalibrationProgressChanged(double calibrationProgress)
        {
            CalibrationProgress = calibrationProgress;
        }

        #endregion
        
        #region Commands

        private void PageUnloadedCommandOnExecute(RoutedEventArgs e)
        {
            // The marker hides first, so the system cursor comes back even though the leave
            // command is disabled next. Going through the setter detaches the PropertyChanged
            // handler, so the logic no longer references this view model, clears the mirrored
            // state and disables every command.
            IsMarkerVisible = false;
            Logic = null;
        }

        private bool PageUnloadedCommandOnCanExecute(RoutedEventArgs e)
        {
            return Logic != null;
        }

        /// <summary>
        /// Entering the view only shows the marker; its position is set by the next mouse move.
        /// </summary>
        private void ViewMouseEnterCommandOnExecute(MouseEventArgs e)
        {
            IsMarkerVisible = true;
        }

        private bool ViewMouseEnterCommandOnCanExecute(MouseEventArgs e)
        {
            return Logic != null;
        }

        private void ViewMouseLeaveCommandOnExecute(MouseEventArgs e)
        {
            IsMarkerVisible = false;
        }

        private bool ViewMouseLeaveCommandOnCanExecute(MouseEventArgs e)
        {
            return Logic != null;
        }

        /// <summary>
        /// The Grid to measure against is the source itself if it is a Grid, otherwise the parent
        /// of an Image, Ellipse or TextBlock when that parent is a Grid. The first match calls
        /// StartCalibration with the pointer position relative to that Grid and returns. If nothing
        /// matches, for example a TextBlock inside a StackPanel, the press is ignored.
        /// </summary>
        private void ViewMouseLeftButtonDownCommandOnExecute(MouseButtonEventArgs e)
        {
            //Grid found
            Grid foundGrid = e.Source as Grid;

            if (foundGrid != null)
            {
                // Logic is dereferenced without a check here, so this relies on CanExecute having
                // passed.
                Logic.StartCalibration(e.GetPosition(foundGrid));

                return;
            }

            //Image found

            //Step 1: Check if source is an Image
            Image foundImage = e.Source as Image;

            if (foundImage != null)
            {
                Grid foundImageGrid = foundImage.Parent as Grid;

                //Step 2: Check parent is a Grid
                if (foundImageGrid != null)
                {
                    Logic.StartCalibration(e.GetPosition(foundImageGrid));

                    return;
                }
            }

            //Ellipse found

            //Step 1: Check if source is an Ellipse
            Ellipse foundEllipse = e.Source as Ellipse;

            if (foundEllipse != null)
            {
                Grid foundEllipseGrid = foundEllipse.Parent as Grid;

                //Step 2: Check parent is a Grid
                if (foundEllipseGrid != null)
                {
                    Logic.StartCalibration(e.GetPosition(foundEllipseGrid));

                    return;
                }
            }

            //TextBlock found

            //Step 1: Check if source is a TextBlock
            TextBlock foundTextBlock = e.Source as TextBlock;

            if (foundTextBlock != null)
            {
                Grid foundTextBlockGrid = foundTextBlock.Parent as Grid;
                
                //Step 2: Check parent is a Grid
                if (foundTextBlockGrid != null)
                {
                    // This is the last candidate, so no return is needed after it.
                    Logic.StartCalibration(e.GetPosition(foundTextBlockGrid));
                }
            }
        }

        private bool ViewMouseLeftButtonDownCommandOnCanExecute(MouseButtonEventArgs e)
        {
            return Logic != null;
        }

        private void ViewMouseLeftButtonUpCommandOnExecute(MouseButtonEventArgs e)
        {
            // Any left-button release over the view calls StopCalibration, whether or not the
            // press found a Grid and started calibration.
            Logic.StopCalibration();
        }

        private bool ViewMouseLeftButtonUpCommandOnCanExecute(MouseButtonEventArgs e)
        {
            return Logic != null;
        }

        /// <summary>
        /// While IsCalibrating is true the marker stays where it was, so it marks the point being
        /// calibrated. Otherwise the pointer's Grid-relative position is found with the same lookup
        /// as the button-down command. The marker moves there and is shown, for example at (120,
        /// 80) when the pointer is over a TextBlock whose parent Grid puts it at that offset.
        /// </summary>
        private void ViewMouseMoveCommandOnExecute(MouseEventArgs e)
        {
            if (IsCalibrating == false)
            {
                //Grid found
                Grid foundGrid = e.Source as Grid;

                if (foundGrid != null)
                {
                    Point foundPosition = e.GetPosition(foundGrid);
                    
                    MarkerPositionX = foundPosition.X;
                    MarkerPositionY = foundPosition.Y;

                    IsMarkerVisible = true;

                    return;
                }

                //Image found

                //Step 1: Check if source is an Image
                Image foundImage = e.Source as Image;

                if (foundImage != null)
                {
                    Grid foundImageGrid = foundImage.Parent as Grid;

                    //Step 2: Check parent is a Grid
                    if (foundImageGrid != null)
                    {
                        Point foundPosition = e.GetPosition(foundImageGrid);

                        MarkerPositionX = foundPosition.X;
                        MarkerPositionY = foundPosition.Y;

                        IsMarkerVisible = true;

                        return;
                    }
                }

                //Ellipse found

                //Step 1: Check if source is an Ellipse
                Ellipse foundEllipse = e.Source as Ellipse;

                if (foundEllipse != null)
                {
                    Grid foundEllipseGrid = foundEllipse.Parent as Grid;

                    //Step 2: Check parent is a Grid
                    if (foundEllipseGrid != null)
                    {
                        Point foundPosition = e.GetPosition(foundEllipseGrid);

                        MarkerPositionX = foundPosition.X;
                        MarkerPositionY = foundPosition.Y;

                        IsMarkerVisible = true;

                        return;
                    }
                }

                //TextBlock found

                //Step 1: Check if source is a TextBlock
                TextBlock foundTextBlock = e.Source as TextBlock;

                if (foundTextBlock != null)
                {
                    Grid foundTextBlockGrid = foundTextBlock.Parent as Grid;

                    //Step 2: Check parent is a Grid
                    if (foundTextBlockGrid != null)
                    {
                        Point foundPosition = e.GetPosition(foundTextBlockGrid);

                        MarkerPositionX = foundPosition.X;
                        MarkerPositionY = foundPosition.Y;

                        IsMarkerVisible = true;

                        return;
                    }
                }

                // No usable Grid was found, for example an Image whose parent is a Canvas, so the
                // marker is hidden and the arrow cursor returns.
                IsMarkerVisible = false;
            }
        }

        private bool ViewMouseMoveCommandOnCanExecute(MouseEventArgs e)
        {
            return Logic != null;
        }

        private void ViewMouseWheelCommandOnExecute(MouseWheelEventArgs e)
        {
            // Integer division turns the wheel delta into a size step. A standard notch of 120
            // gives +10, and -120 gives -10, while a high-resolution delta below 12 in magnitude
            // gives 0 and leaves the size unchanged. No bound is applied here, and the new size
            // comes back through the CalibrationMarkerSize notification.
            Logic.CalibrationMarkerSize += e.Delta / 12;
        }

        private bool ViewMouseWheelCommandOnCanExecute(MouseWheelEventArgs e)
        {
            return Logic != null;
        }

        private void CancelCommandOnExecute()
        {
            // Cancel only sets the logic's Mode to None. It does not call StopCalibration or touch
            // the mirrored state here; those change only if the logic raises notifications in
            // response.
            Logic.Mode = GazeTrackingMode.None;
        }

        private bool CancelCommandOnCanExecute()
        {
            return Logic != null;
        }

        #endregion
    }
}
