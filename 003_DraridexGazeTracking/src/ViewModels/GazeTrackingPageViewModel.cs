/*
 * Mirrors the state of a GazeTrackingLogic object into bindable properties for a WPF page, and
 * turns page commands into calls on that object. Assigning Logic detaches the previous instance
 * and resets every mirrored property to a default. It then copies the new instance's current
 * values and subscribes to its PropertyChanged. Later changes reach LogicOnPropertyChanged, which
 * moves them onto the dispatcher thread and passes each named property to its matching
 * LogicOn…Changed method. Some of those setters recompute IsGazePositionValid or refresh command
 * availability, and dialogs are requested through RaiseServiceRequested rather than opened here.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Draridex.GazeTracking.DataModels;
using Draridex.GazeTracking.Views;
using Gazette.ComponentModel;
using Gazette.Windows.Input;
using Gazette.Windows.Interactivity;

namespace Draridex.GazeTracking.ViewModels
{
  public partial class GazeTrackingPageViewModel : ViewModelBase
  {
    /// <summary>
    /// The instance whose state is mirrored; it is null before the first assignment and after the
    /// page-unloaded command clears it.
    /// </summary>
    private GazeTrackingLogic _logic;
    private string _errorMessage;
    private System.Windows.Media.Imaging.WriteableBitmap _eyeCameraImage;
    private double _actualEyeCameraFrameRate;
    private bool _isEyeCameraRoiEditing;
    /// <summary>
    /// Kept as a double Rect for binding, while the logic uses Int32Rect; only
    /// LogicOnEyeCameraRoiChanged writes it, so it changes only when the logic reports a new
    /// region.
    /// </summary>
    private Rect _eyeCameraRoi;
    private bool _isEyePositionValid;
    private Point _eyePosition;
    private Size _pupilSize;
    private double _pupilAngle;
    private System.Windows.Media.Imaging.WriteableBitmap _frontCameraImage;
    private double _actualFrontCameraFrameRate;
    private bool _isCalibrationValid;
    private bool _isGazePositionValid;
    private Point _gazePosition;
    private Color _gazePositionMarkerColor;
    private GazePositionMarkerSizeMode _gazePositionMarkerSizeMode;
    private double _gazePositionMarkerSize;
    /// <summary>
    /// Mirrors the logic's dynamic marker size separately from the fixed GazePositionMarkerSize;
    /// which one applies depends on GazePositionMarkerSizeMode.
    /// </summary>
    private double _gazePositionDynamicMarkerSize;
    private GazeTrackingMode _mode;
    private readonly RelayCommand<RoutedEventArgs> _pageUnloadedCommand;
    private readonly RelayCommand<MouseEventArgs> _editEyeCameraRoiCommand;
    private readonly RelayCommand _decideEyeCameraRoiCommand;
    private readonly RelayCommand _startCalibrationCommand;
    private readonly RelayCommand _loadCalibrationDataCommand;
    private readonly RelayCommand<PositionAdjustEventArgs> _adjustGazePositionCommand;
    private readonly RelayCommand _startRecordingCommand;
    private readonly RelayCommand _stopRecordingCommand;
    private readonly RelayCommand _showSettingsDialogCommand;
    private readonly RelayCommand _backToChannelSelectionPageCommand;

    /// <summary>
    /// Swapping the logic is the only way this view model attaches to or detaches from a source;
    /// nothing below runs when SetProperty reports no change, so reassigning the same instance
    /// neither resets nor resubscribes.
    /// </summary>
    public GazeTrackingLogic Logic
    {
      get { return _logic; }
      set
      {
        // Captured before SetProperty overwrites _logic, because the old instance is needed to
        // detach its handler.
        var oldLogic = Logic;
        if (SetProperty(ref _logic, value))
        {
          if (oldLogic != null)
          {
            // The handler is removed before the reset so that the old instance no longer drives
            // these properties; the defaults then clear stale images, positions and flags, and
            // when the new value is null the page is left showing empty values.
            oldLogic.PropertyChanged -= LogicOnPropertyChanged;
            LogicOnGazePositionDynamicMarkerSizeChanged(0);
            LogicOnGazePositionChanged(default(Point));
            LogicOnIsCalibrationValidChanged(false);
            LogicOnPupilAngleChanged(0);
            LogicOnPupilSizeChanged(default(Size));
            LogicOnEyePositionChanged(default(Point));
            LogicOnIsEyePositionValidChanged(false);
            LogicOnGazePositionMarkerSizeChanged(0);
            LogicOnGazePositionMarkerSizeModeChanged(GazePositionMarkerSizeMode.Fixed);
            LogicOnGazePositionMarkerColorChanged(Colors.Transparent);
            LogicOnEyeCameraRoiChanged(default(System.Windows.Int32Rect));
            LogicOnModeChanged(GazeTrackingMode.None);
            LogicOnActualFrontCameraFrameRateChanged(0);
            LogicOnFrontCameraImageChanged(null);
            LogicOnActualEyeCameraFrameRateChanged(0);
            LogicOnEyeCameraImageChanged(null);
            LogicOnErrorMessageChanged(null);
          }
          if (Logic != null)
          {
            // Current values are copied before the handler is attached, so the page starts in step
            // with the new logic instead of waiting for its next change; both validity flags feed
            // UpdateIsGazePositionValid, and either order ends with their AND.
            LogicOnErrorMessageChanged(Logic.ErrorMessage);
            LogicOnEyeCameraImageChanged(Logic.EyeCameraImage);
            LogicOnActualEyeCameraFrameRateChanged(Logic.ActualEyeCameraFrameRate);
            LogicOnFrontCameraImageChanged(Logic.FrontCameraImage);
            LogicOnActualFrontCameraFrameRateChanged(Logic.ActualFrontCameraFrameRate);
            LogicOnModeChanged(Logic.Mode);
            LogicOnEyeCameraRoiChanged(Logic.EyeCameraRoi);
            LogicOnGazePositionMarkerColorChanged(Logic.GazePositionMarkerColor);
            LogicOnGazePositionMarkerSizeModeChanged(Logic.GazePositionMarkerSizeMode);
            LogicOnGazePositionMarkerSizeChanged(Logic.GazePositionMarkerSize);
            LogicOnIsEyePositionValidChanged(Logic.IsEyePositionValid);
            LogicOnEyePositionChanged(Logic.EyePosition);
            LogicOnPupilSizeChanged(Logic.PupilSize);
            LogicOnPupilAngleChanged(Logic.PupilAngle);
            LogicOnIsCalibrationValidChanged(Logic.IsCalibrationValid);
            LogicOnGazePositionChanged(Logic.GazePosition);
            LogicOnGazePositionDynamicMarkerSizeChanged(Logic.GazePositionDynamicMarkerSize);
            Logic.PropertyChanged += LogicOnPropertyChanged;
          }
          // Every command's CanExecute checks Logic for null, so all of them must be re-queried
          // whenever the instance changes.
          _pageUnloadedCommand.RaiseCanExecuteChanged();
          _editEyeCameraRoiCommand.RaiseCanExecuteChanged();
          _decideEyeCameraRoiCommand.RaiseCanExecuteChanged();
          _startCalibrationCommand.RaiseCanExecuteChanged();
          _loadCalibrationDataCommand.RaiseCanExecuteChanged();
          _adjustGazePositionCommand.RaiseCanExecuteChanged();
          _startRecordingCommand.RaiseCanExecuteChanged();
          _stopRecordingCommand.RaiseCanExecuteChanged();
          _showSettingsDialogCommand.RaiseCanExecuteChanged();
          _backToChannelSelectionPageCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public string ErrorMessage
    {
      get { return _errorMessage; }
      private set { SetProperty(ref _errorMessage, value); }
    }

    public System.Windows.Media.Imaging.WriteableBitmap EyeCameraImage
    {
      get { return _eyeCameraImage; }
      private set { SetProperty(ref _eyeCameraImage, value); }
    }

    public double ActualEyeCameraFrameRate
    {
      get { return _actualEyeCameraFrameRate; }
      private set { SetProperty(ref _actualEyeCameraFrameRate, value); }
    }

    /// <summary>
    /// The Edit and Decide commands are enabled in opposite states of this flag, so a change
    /// refreshes both.
    /// </summary>
    public bool IsEyeCameraRoiEditing
    {
      get { return _isEyeCameraRoiEditing; }
      private set
      {
        if (SetProperty(ref _isEyeCameraRoiEditing, value))
        {
          _editEyeCameraRoiCommand.RaiseCanExecuteChanged();
          _decideEyeCameraRoiCommand.RaiseCanExecuteChanged();
        }
      }
    }

    /// <summary>
    /// Reading returns the mirrored value; writing rounds to integers and pushes the result to the
    /// logic, and the field here changes only when the logic raises "EyeCameraRoi" back. Math.Round
    /// sends halves to the even integer, so Rect(10.4, 20.6, 99.5, 50.2) becomes Int32Rect(10, 21,
    /// 100, 50), while a width of 98.5 becomes 98. With no logic the write is dropped.
    /// </summary>
    public Rect EyeCameraRoi
    {
      get { return _eyeCameraRoi; }
      set
      {
        if (Logic != null)
          Logic.EyeCameraRoi =
            new System.Windows.Int32Rect((int) Math.Round(value.Left), (int) Math.Round(value.Top),
              (int) Math.Round(value.Width), (int) Math.Round(value.Height));
      }
    }

    /// <summary>
    /// Eye validity is one of the two inputs to IsGazePositionValid, so any change recomputes it.
    /// </summary>
    public bool IsEyePositionValid
    {
      get { return _isEyePositionValid; }
      private set
      {
        if (SetProperty(ref _isEyePositionValid, value))
          UpdateIsGazePositionValid();
      }
    }

    public Point EyePosition
    {
      get { return _eyePosition; }
      private set { SetProperty(ref _eyePosition, value); }
    }

    public Size PupilSize
    {
      get { return _pupilSize; }
      private set { SetProperty(ref _pupilSize, value); }
    }

    public double PupilAngle
    {
      get { return _pupilAngle; }
      private set { SetProperty(ref _pupilAngle, value); }
    }

    public System.Windows.Media.Imaging.WriteableBitmap FrontCameraImage
    {
      get { return _frontCameraImage; }
      private set { SetProperty(ref _frontCameraImage, value); }
    }

    public double ActualFrontCameraFrameRate
    {
      get { return _actualFrontCameraFrameRate; }
      private set { SetProperty(ref _actualFrontCameraFrameRate, value); }
    }

    /// <summary>
    /// Calibration validity both feeds IsGazePositionValid and gates the adjust and start-recording
    /// commands.
    /// </summary>
    public bool IsCalibrationValid
    {
      get { return _isCalibrationValid; }
      private set
      {
        if (SetProperty(ref _isCalibrationValid, value))
        {
          UpdateIsGazePositionValid();
          _adjustGazePositionCommand.RaiseCanExecuteChanged();
          _startRecordingCommand.RaiseCanExecuteChanged();
        }
      }
    }

    /// <summary>
    /// Set only by UpdateIsGazePositionValid, never directly from the logic.
    /// </summary>
    public bool IsGazePositionValid
    {
      get { return _isGazePositionValid; }
      private set { SetProperty(ref _isGazePositionValid, value); }
    }

    public Point GazePosition
    {
      get { return _gazePosition; }
      private set { SetProperty(ref _gazePosition, value); }
    }

    public Color GazePositionMarkerColor
    {
      get { return _gazePositionMarkerColor; }
      private set { SetProperty(ref _gazePositionMarkerColor, value); }
    }

    public GazePositionMarkerSizeMode GazePositionMarkerSizeMode
    {
      get { return _gazePositionMarkerSizeMode; }
      private set { SetProperty(ref _gazePositionMarkerSizeMode, value); }
    }

    public double GazePositionMarkerSize
    {
      get { return _gazePositionMarkerSize; }
      private set { SetProperty(ref _gazePositionMarkerSize, value); }
    }

    public double GazePositionDynamicMarkerSize
    {
      get { return _gazePositionDynamicMarkerSize; }
      private set { SetProperty(ref _gazePositionDynamicMarkerSize, value); }
    }

    /// <summary>
    /// The start-calibration, start-recording, stop-recording and settings commands all test Mode,
    /// so a change refreshes those four.
    /// </summary>
    public GazeTrackingMode Mode
    {
      get { return _mode; }
      private set
      {
        if (SetProperty(ref _mode, value))
        {
          _startCalibrationCommand.RaiseCanExecuteChanged();
          _startRecordingCommand.RaiseCanExecuteChanged();
          _stopRecordingCommand.RaiseCanExecuteChanged();
          _showSettingsDialogCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public ICommand PageUnloadedCommand
    {
      get { return _pageUnloadedCommand; }
    }

    public ICommand EditEyeCameraRoiCommand
    {
      get { return _editEyeCameraRoiCommand; }
    }

    public ICommand DecideEyeCameraRoiCommand
    {
      get { return _decideEyeCameraRoiCommand; }
    }

    public ICommand StartCalibrationCommand
    {
      get { return _startCalibrationCommand; }
    }

    public ICommand LoadCalibrationDataCommand
    {
      get { return _loadCalibrationDataCommand; }
    }

    public ICommand AdjustGazePositionCommand
    {
      get { return _adjustGazePositionCommand; }
    }

    public ICommand StartRecordingCommand
    {
      get { return _startRecordingCommand; }
    }

    public ICommand StopRecordingCommand
    {
      get { return _stopRecordingCommand; }
    }

    public ICommand ShowSettingsDialogCommand
    {
      get { return _showSettingsDialogCommand; }
    }

    public ICommand BackToChannelSelectionPageCommand
    {
      get { return _backToChannelSelectionPageCommand; }
    }

    /// <summary>
    /// Application.Current must exist when this runs, since its dispatcher is captured for
    /// marshalling. The commands are built here, so the readonly fields are in place before any
    /// Logic assignment calls RaiseCanExecuteChanged on them.
    /// </summary>
    public GazeTrackingPageViewModel()
    {
      Dispatcher = Application.Current.Dispatcher;
      _pageUnloadedCommand = new RelayCommand<RoutedEventArgs>(PageUnloadedCommandOnExecute,
        PageUnloadedCommandOnCanExecute);
      _editEyeCameraRoiCommand = new RelayCommand<MouseEventArgs>(EditEyeCameraRoiCommandOnExecute,
        EditEyeCameraRoiCommandOnCanExecute);
      _decideEyeCameraRoiCommand = new RelayCommand(DecideEyeCameraRoiCommandOnExecute,
        DecideEyeCameraRoiCommandOnCanExecute);
      _startCalibrationCommand = new RelayCommand(StartCalibrationCommandOnExecute,
        StartCalibrationCommandOnCanExecute);
      _loadCalibrationDataCommand = new RelayCommand(LoadCalibrationDataCommandOnExecute,
        LoadCalibrationDataCommandOnCanExecute);
      _adjustGazePositionCommand = new RelayCommand<PositionAdjustEventArgs>(AdjustGazePositionCommandOnExecute,
        AdjustGazePositionCommandOnCanExecute);
      _startRecordingCommand = new RelayCommand(StartRecordingCommandOnExecute, StartRecordingCommandOnCanExecute);
      _stopRecordingCommand = new RelayCommand(StopRecordingCommandOnExecute, StopRecordingCommandOnCanExecute);
      _showSettingsDialogCommand = new RelayCommand(ShowSettingsDialogCommandOnExecute,
        ShowSettingsDialogCommandOnCanExecute);
      _backToChannelSelectionPageCommand = new RelayCommand(BackToChannelSelectionPageCommandOnExecute,
        BackToChannelSelectionPageCommandOnCanExecute);
    }

    /// <summary>
    /// The UI thread's dispatcher; property changes raised on any other thread are re-posted to it.
    /// </summary>
    private System.Windows.Threading.Dispatcher Dispatcher { get; }

    /// <summary>
    /// When called off the dispatcher thread, the method re-queues itself with the same sender and
    /// arguments through BeginInvoke and returns without waiting. On the dispatcher thread, each
    /// case reads the property's current value from the logic at handling time, not at raise time.
    /// Several queued notifications for one property therefore all apply its latest value.
    /// </summary>
    private void LogicOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The thread is compared by identity, so any thread other than the dispatcher's takes the
      // queued path.
      if (!Equals(Dispatcher.Thread, Thread.CurrentThread))
      {
        Dispatcher.BeginInvoke(new PropertyChangedEventHandler(LogicOnPropertyChanged), sender, e);
        return;
      }

      // Senders other than the current Logic, such as one cleared or replaced while its change was
      // queued, and property names not listed, are ignored.
      var logic = sender as GazeTrackingLogic;
      // Property names are matched as literal strings, so renaming a property on the logic
      // requires renaming its case here, or its changes stop reaching the page.
      if (logic != null && logic == Logic)
        switch (e.PropertyName)
        {
          case "ErrorMessage":
            LogicOnErrorMessageChanged(logic.ErrorMessage);
            break;
          case "EyeCameraImage":
            LogicOnEyeCameraImageChanged(logic.EyeCameraImage);
            break;
          case "ActualEyeCameraFrameRate":
            LogicOnActualEyeCameraFrameRateChanged(logic.ActualEyeCameraFrameRate);
            break;
          case "FrontCameraImage":
            LogicOnFrontCameraImageChanged(logic.FrontCameraImage);
            break;
          case "ActualFrontCameraFrameRate":
            LogicOnActualFrontCameraFrameRateChanged(logic.ActualFrontCameraFrameRate);
            break;
          case "Mode":
            LogicOnModeChanged(logic.Mode);
            break;
          case "EyeCameraRoi":
            LogicOnEyeCameraRoiChanged(logic.EyeCameraRoi);
            break;
          case "GazePositionMarkerColor":
            LogicOnGazePositionMarkerColorChanged(logic.GazePositionMarkerColor);
            break;
          case "GazePositionMarkerSizeMode":
            LogicOnGazePositionMarkerSizeModeChanged(logic.GazePositionMarkerSizeMode);
            break;
          case "GazePositionMarkerSize":
            LogicOnGazePositionMarkerSizeChanged(logic.GazePositionMarkerSize);
            break;
          case "IsEyePositionValid":
            LogicOnIsEyePositionValidChanged(logic.IsEyePositionValid);
            break;
          case "EyePosition":
            LogicOnEyePositionChanged(logic.EyePosition);
            break;
          case "PupilSize":
            LogicOnPupilSizeChanged(logic.PupilSize);
            break;
          case "PupilAngle":
            LogicOnPupilAngleChanged(logic.PupilAngle);
            break;
          case "IsCalibrationValid":
            LogicOnIsCalibrationValidChanged(logic.IsCalibrationValid);
            break;
          case "GazePosition":
            LogicOnGazePositionChanged(logic.GazePosition);
            break;
          case "GazePositionDynamicMarkerSize":
            LogicOnGazePositionDynamicMarkerSizeChanged(logic.GazePositionDynamicMarkerSize);
            break;
        }
    }

    /// <summary>
    /// Each LogicOn…Changed method is the single route into its property, shared by the reset, the
    /// initial copy and the change handler, so side effects in the property setters run on all
    /// three paths.
    /// </summary>
    private void LogicOnErrorMessageChanged(string errorMessage)
    {
      ErrorMessage = errorMessage;
    }

    private void LogicOnEyeCameraImageChanged(System.Windows.Media.Imaging.WriteableBitmap image)
    {
      EyeCameraImage = image;
    }

    private void LogicOnActualEyeCameraFrameRateChanged(double actualEyeCameraFrameRate)
    {
      ActualEyeCameraFrameRate = actualEyeCameraFrameRate;
    }

    private void LogicOnFrontCameraImageChanged(System.Windows.Media.Imaging.WriteableBitmap image)
    {
      FrontCameraImage = image;
    }

    private void LogicOnActualFrontCameraFrameRateChanged(double actualFrontCameraFrameRate)
    {
      ActualFrontCameraFrameRate = actualFrontCameraFrameRate;
    }

    private void LogicOnModeChanged(GazeTrackingMode mode)
    {
      Mode = mode;
    }

    /// <summary>
    /// Written straight to the field with an explicit name because the public EyeCameraRoi setter
    /// pushes to the logic instead of storing. Int32Rect(10, 21, 100, 50) becomes Rect(10, 21, 100,
    /// 50), and the default Int32Rect used on reset becomes an empty rectangle at the origin.
    /// </summary>
    private void LogicOnEyeCameraRoiChanged(System.Windows.Int32Rect eyeCameraRoi)
    {
      SetProperty(ref _eyeCameraRoi,
        new Rect(eyeCameraRoi.X, eyeCameraRoi.Y, eyeCameraRoi.Width, eyeCameraRoi.Height),
        "EyeCameraRoi");
    }

    private void LogicOnGazePositionMarkerColorChanged(Color gazePositionMarkerColor)
    {
      GazePositionMarkerColor = gazePositionMarkerColor;
    }

    private void LogicOnGazePositionMarkerSizeModeChanged(GazePositionMarkerSizeMode gazePositionMarkerSizeMode)
    {
      GazePositionMarkerSizeMode = gazePositionMarkerSizeMode;
    }

    private void LogicOnGazePositionMarkerSizeChanged(double gazePositionMarkerSize)
    {
      GazePositionMarkerSize = gazePositionMarkerSize;
    }

    private void LogicOnIsEyePositionValidChanged(bool isEyePositionValid)
    {
      IsEyePositionValid = isEyePositionValid;
    }

    private void LogicOnEyePositionChanged(Point eyePosition)
    {
      EyePosition = eyePosition;
    }

    private void LogicOnPupilSizeChanged(Size pupilSize)
    {
      PupilSize = pupilSize;
    }

    private void LogicOnPupilAngleChanged(double pupilAngle)
    {
      PupilAngle = pupilAngle;
    }

    private void LogicOnIsCalibrationValidChanged(bool isCalibrationValid)
    {
      IsCalibrationValid = isCalibrationValid;
    }

    private void LogicOnGazePositionChanged(Point gazePosition)
    {
      GazePosition = gazePosition;
    }

    private void LogicOnGazePositionDynamicMarkerSizeChanged(double gazePositionDynamicMarkerSize)
    {
      GazePositionDynamicMarkerSize = gazePositionDynamicMarkerSize;
    }

    /// <summary>
    /// Gaze is valid only when both inputs are; for example, a tracked eye with no valid
    /// calibration gives false.
    /// </summary>
    private void UpdateIsGazePositionValid()
    {
      IsGazePositionValid = IsEyePositionValid && IsCalibrationValid;
    }

    /// <summary>
    /// Clearing Logic runs the reset path in the Logic setter, which also disables every command,
    /// this one included, since all of them require a logic.
    /// </summary>
    private void PageUnloadedCommandOnExecute(RoutedEventArgs e)
    {
      Logic = null;
    }

    private bool PageUnloadedCommandOnCanExecute(RoutedEventArgs e)
    {
      return Logic != null;
    }

    /// <summary>
    /// The mouse arguments are not read; only the editing flag flips, which disables this command
    /// and enables Decide.
    /// </summary>
    private void EditEyeCameraRoiCommandOnExecute(MouseEventArgs e)
    {
      IsEyeCameraRoiEditing = true;
    }

    private bool EditEyeCameraRoiCommandOnCanExecute(MouseEventArgs e)
    {
      return Logic != null && !IsEyeCameraRoiEditing;
    }

    /// <summary>
    /// Ending the edit only clears the flag; the region itself reaches the logic through the
    /// EyeCameraRoi setter, not through this command.
    /// </summary>
    private void DecideEyeCameraRoiCommandOnExecute()
    {
      IsEyeCameraRoiEditing = false;
    }

    private bool DecideEyeCameraRoiCommandOnCanExecute()
    {
      return Logic != null && IsEyeCameraRoiEditing;
    }

    /// <summary>
    /// Only the logic's mode is set; the local Mode, and with it the dependent commands, updates
    /// once the logic raises its "Mode" change.
    /// </summary>
    private void StartCalibrationCommandOnExecute()
    {
      Logic.Mode = GazeTrackingMode.Calibration;
    }

    private bool StartCalibrationCommandOnCanExecute()
    {
      return Logic != null && Mode == GazeTrackingMode.None;
    }

    /// <summary>
    /// The dialog's settings are handed to whatever handles the service request; its starting
    /// folder comes from the logic's VideoFolderName.
    /// </summary>
    private void LoadCalibrationDataCommandOnExecute()
    {
      var request = new OpenFileDialogServiceRequest
      {
        AddExtension = true,
        CheckFileExists = true,
        CheckPathExists = true,
        DefaultExt = "calibration",
        Filter = "Calibration Data(*.calibration)|*.calibration",
        InitialDirectory = Logic.VideoFolderName,
        Multiselect = false,
        ReadOnlyChecked = true,
        RestoreDirectory = true,
        ShowReadOnly = true
      };

      // The "as" cast yields null when the handler returns nothing or another type. The file is
      // loaded only when a response of the right type carries a Result of true; a null or false
      // Result leaves the calibration untouched.
      var response = RaiseServiceRequested(request) as OpenFileDialogServiceResponse;
      if (response != null)
        if (response.Result != null)
          if (response.Result.Value)
            Logic.LoadCalibrationData(response.FileName);
    }

    private bool LoadCalibrationDataCommandOnCanExecute()
    {
      return Logic != null;
    }

    /// <summary>
    /// The delta from the event arguments is passed on unchanged; the command is available only
    /// while calibration is valid.
    /// </summary>
    private void AdjustGazePositionCommandOnExecute(PositionAdjustEventArgs e)
    {
      Logic.AdjustGazePosition(e.PositionDelta);
    }

    private bool AdjustGazePositionCommandOnCanExecute(PositionAdjustEventArgs e)
    {
      return Logic != null && IsCalibrationValid;
    }

    /// <summary>
    /// Recording can start only from mode None with a valid calibration, so it can't begin during
    /// calibration.
    /// </summary>
    private void StartRecordingCommandOnExecute()
    {
      Logic.Mode = GazeTrackingMode.Recording;
    }

    private bool StartRecordingCommandOnCanExecute()
    {
      return Logic != null && Mode == GazeTrackingMode.None && IsCalibrationValid;
    }

    /// <summary>
    /// Stop is enabled only in Recording mode, so no command in this class leaves Calibration mode;
    /// that change has to come from the logic.
    /// </summary>
    private void StopRecordingCommandOnExecute()
    {
      Logic.Mode = GazeTrackingMode.None;
    }

    private bool StopRecordingCommandOnCanExecute()
    {
      return Logic != null && Mode == GazeTrackingMode.Recording;
    }

    /// <summary>
    /// The settings window is requested by its type's full name and is available only in mode None.
    /// </summary>
    private void ShowSettingsDialogCommandOnExecute()
    {
      RaiseServiceRequested(new WindowManagementServiceRequest
      {
        Action = WindowManagementAction.Show,
        WindowTypeName = typeof(SettingsWindow).FullName
      });
    }

    private bool ShowSettingsDialogCommandOnCanExecute()
    {
      return Logic != null && Mode == GazeTrackingMode.None;
    }

    /// <summary>
    /// No navigation happens here; the command only sets the logic's Status to Terminated.
    /// </summary>
    private void BackToChannelSelectionPageCommandOnExecute()
    {
      Logic.Status = Framework.LogicStatus.Terminated;
    }

    private bool BackToChannelSelectionPageCommandOnCanExecute()
    {
      return Logic != null;
    }
  }
}
