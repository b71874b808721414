/*
 * Mirrors the settings of a GazeTrackingLogic into its own fields so a settings window can bind to
 * them. Each public setter passes the value to Logic and does not store it. The local field
 * changes only when Logic raises PropertyChanged, so every edit makes a round trip before the
 * getter shows it. Assigning a new Logic detaches the old one, resets all mirrored values, copies
 * the new values and then subscribes. The folder command asks an outside handler for a folder
 * dialog through RaiseServiceRequested and writes the chosen folder back to Logic.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using Draridex.GazeTracking.DataModels;
using Gazette.ComponentModel;
using Gazette.Windows.Input;
using Gazette.Windows.Interactivity;

namespace Draridex.GazeTracking.ViewModels
{
	public class SettingsWindowViewModel : ViewModelBase
	{
		/// <summary>
		/// The source of every mirrored value; while it is null, the public setters throw the
		/// incoming value away.
		/// </summary>
		private GazeTrackingLogic _logic;

		public GazeTrackingLogic Logic
		{
			get { return this._logic; }
			set
			{
				// Read before SetProperty overwrites the field, because the old instance is needed
				// to unsubscribe from its events.
				GazeTrackingLogic oldLogic = this.Logic;

				if (this.SetProperty(ref this._logic, value))
				{
					if (oldLogic != null)
					{
						// Detach first so the old logic can no longer push values into this view
						// model after the reset below.
						oldLogic.PropertyChanged -= this.LogicOnPropertyChanged;

						// Reset each mirrored value to a neutral default, for example size 0 and
						// Transparent color, so a null new Logic leaves the view without stale
						// values from the old one.
						this.LogicOnIsTimestampRecordingEnabledChanged(false);
						this.LogicOnIsGazePositionRecordingEnabledChanged(false);
						this.LogicOnGazePositionMarkerSizeGrowingSpeedChanged(0);
						this.LogicOnGazePositionMarkerSizeChanged(0);
						this.LogicOnGazePositionMarkerSizeModeChanged(default(GazePositionMarkerSizeMode));
						this.LogicOnGazePositionMarkerColorChanged(Colors.Transparent);
						this.LogicOnFrontCameraChannelFileNameSuffixChanged(string.Empty);
						this.LogicOnEyeCameraChannelFileNameSuffixChanged(string.Empty);
						this.LogicOnVideoFolderNameChanged(string.Empty);
					}

					if (this.Logic != null)
					{
						// Copy the new logic's current state first, since the subscription below
						// only reports later changes.
						this.LogicOnVideoFolderNameChanged(this.Logic.VideoFolderName);
						this.LogicOnEyeCameraChannelFileNameSuffixChanged(this.Logic.EyeCameraChannelFileNameSuffix);
						this.LogicOnFrontCameraChannelFileNameSuffixChanged(this.Logic.FrontCameraChannelFileNameSuffix);
						this.LogicOnGazePositionMarkerColorChanged(this.Logic.GazePositionMarkerColor);
						this.LogicOnGazePositionMarkerSizeModeChanged(this.Logic.GazePositionMarkerSizeMode);
						this.LogicOnGazePositionMarkerSizeChanged(this.Logic.GazePositionMarkerSize);
						this.LogicOnGazePositionMarkerSizeGrowingSpeedChanged(this.Logic.GazePositionMarkerSizeGrowingSpeed);
						this.LogicOnIsGazePositionRecordingEnabledChanged(this.Logic.IsGazePositionRecordingEnabled);
						this.LogicOnIsTimestampRecordingEnabledChanged(this.Logic.IsTimestampRecordingEnabled);
	
						this.Logic.PropertyChanged += this.LogicOnPropertyChanged;
					}

					// Whether the command can run depends on Logic being non-null, so bound
					// controls must re-query it after every swap.
					this._selectVideoFolderCommand.RaiseCanExecuteChanged();
				}
			}
		}

		private string _videoFolderName;

		public string VideoFolderName
		{
			get { return this._videoFolderName; }
			// Private, because the folder is only set from Logic notifications; users change it
			// through SelectVideoFolderCommand.
			private set { this.SetProperty(ref this._videoFolderName, value); }
		}

		private string _eyeCameraChannelFileNameSuffix;

		public string EyeCameraChannelFileNameSuffix
		{
			get { return this._eyeCameraChannelFileNameSuffix; }
			// The value goes only to Logic, and the getter still returns the old field until Logic
			// raises PropertyChanged. The setters below follow the same pattern.
			set
			{
				if (this.Logic != null)
				{
					this.Logic.EyeCameraChannelFileNameSuffix = value;
				}
			}
		}

		private string _frontCameraChannelFileNameSuffix;

		public string FrontCameraChannelFileNameSuffix
		{
			get { return this._frontCameraChannelFileNameSuffix; }
			set
			{
				if (this.Logic != null)
				{
					this.Logic.FrontCameraChannelFileNameSuffix = value;
				}
			}
		}

		private Color _gazePositionMarkerColor;

		public Color GazePositionMarkerColor
		{
			get { return this._gazePositionMarkerColor; }
			set
			{
				if (this.Logic != null)
				{
					this.Logic.GazePositionMarkerColor = value;
				}
			}
		}

		private GazePositionMarkerSizeMode _gazePositionMarkerSizeMode;

		public GazePositionMarkerSizeMode GazePositionMarkerSizeMode
		{
			get { return this._gazePositionMarkerSizeMode; }
			set
			{
				if (this.Logic != null)
				{
					this.Logic.GazePositionMarkerSizeMode = value;
				}
			}
		}

		private int _gazePositionMarkerSize;

		/// <summary>
		/// If Logic adjusts the value it is given, the view shows Logic's value, because the field
		/// is filled from Logic's notification.
		/// </summary>
		public int GazePositionMarkerSize
		{
			get { return this._gazePositionMarkerSize; }
			set
			{
				if (this.Logic != null)
				{
					this.Logic.GazePositionMarkerSize = value;
				}
			}
		}

		private int _gazePositionMarkerSizeGrowingSpeed;

		public int GazePositionMarkerSizeGrowingSpeed
		{
			get { return this._gazePositionMarkerSizeGrowingSpeed; }
			set
			{
				if (this.Logic != null)
				{
					this.Logic.GazePositionMarkerSizeGrowingSpeed = value;
				}
			}
		}

		private bool _isGazePositionRecordingEnabled;

		public bool IsGazePositionRecordingEnabled
		{
			get { return this._isGazePositionRecordingEnabled; }
			set
			{
				if (this.Logic != null)
				{
					this.Logic.IsGazePositionRecordingEnabled = value;
				}
			}
		}

		private bool _isTimestampRecordingEnabled;

		public bool IsTimestampRecordingEnabled
		{
			get { return this._isTimestampRecordingEnabled; }
			set
			{
				if (this.Logic != null)
				{
					this.Logic.IsTimestampRecordingEnabled = value;
				}
			}
		}

		private readonly RelayCommand _selectVideoFolderCommand;

		public ICommand SelectVideoFolderCommand
		{
			get { return this._selectVideoFolderCommand; }
		}

		public SettingsWindowViewModel()
		{
			// Built once and kept for the object's lifetime; its can-execute check reads Logic on
			// each query.
			this._selectVideoFolderCommand = new RelayCommand(this.SelectVideoFolderCommandOnExecute, this.SelectVideoFolderCommandOnCanExecute);
		}

		/// <summary>
		/// Matches the property name to the one mirrored value to refresh; names that match none
		/// are ignored.
		/// </summary>
		private void LogicOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reads values from the sender rather than from Logic, so the refresh uses the object
			// that raised the event.
			GazeTrackingLogic logic = sender as GazeTrackingLogic;

			if (logic != null)
			{
				if (e.PropertyName == nameof(GazeTrackingLogic.VideoFolderName))
					this.LogicOnVideoFolderNameChanged(logic.VideoFolderName);
				else if (e.PropertyName == nameof(GazeTrackingLogic.EyeCameraChannelFileNameSuffix))
					this.LogicOnEyeCameraChannelFileNameSuffixChanged(logic.EyeCameraChannelFileNameSuffix);
				else if (e.PropertyName == nameof(GazeTrackingLogic.FrontCameraChannelFileNameSuffix))
					this.LogicOnFrontCameraChannelFileNameSuffixChanged(logic.FrontCameraChannelFileNameSuffix);
				else if (e.PropertyName == nameof(GazeTrackingLogic.GazePositionMarkerColor))
					this.LogicOnGazePositionMarkerColorChanged(logic.GazePositionMarkerColor);
				else if (e.PropertyName == nameof(GazeTrackingLogic.GazePositionMarkerSizeMode))
					this.LogicOnGazePositionMarkerSizeModeChanged(logic.GazePositionMarkerSizeMode);
				else if (e.PropertyName == nameof(GazeTrackingLogic.GazePositionMarkerSize))
					this.LogicOnGazePositionMarkerSizeChanged(logic.GazePositionMarkerSize);
				else if (e.PropertyName == nameof(GazeTrackingLogic.GazePositionMarkerSizeGrowingSpeed))
					this.LogicOnGazePositionMarkerSizeGrowingSpeedChanged(logic.GazePositionMarkerSizeGrowingSpeed);
				else if (e.PropertyName == nameof(GazeTrackingLogic.IsGazePositionRecordingEnabled))
					this.LogicOnIsGazePositionRecordingEnabledChanged(logic.IsGazePositionRecordingEnabled);
				else if (e.PropertyName == nameof(GazeTrackingLogic.IsTimestampRecordingEnabled))
					this.LogicOnIsTimestampRecordingEnabledChanged(logic.IsTimestampRecordingEnabled);
			}
		}

		private void LogicOnVideoFolderNameChanged(string videoFolderName)
		{
			this.VideoFolderName = videoFolderName;
		}

		private void LogicOnEyeCameraChannelFileNameSuffixChanged(string eyeCameraChannelFileNameSuffix)
		{
			// Passes the public property name explicitly, because the field is set here and not in
			// that property's setter, so bindings on EyeCameraChannelFileNameSuffix get the
			// notification.
			this.SetProperty(ref this._eyeCameraChannelFileNameSuffix, eyeCameraChannelFileNameSuffix, nameof(this.EyeCameraChannelFileNameSuffix));
		}

		private void LogicOnFrontCameraChannelFileNameSuffixChanged(string frontCameraChannelFileNameSuffix)
		{
			this.SetProperty(ref this._frontCameraChannelFileNameSuffix, frontCameraChannelFileNameSuffix, nameof(this.FrontCameraChannelFileNameSuffix));
		}

		private void LogicOnGazePositionMarkerColorChanged(Color gazePositionMarkerColor)
		{
			this.SetProperty(ref this._gazePositionMarkerColor, gazePositionMarkerColor, nameof(this.GazePositionMarkerColor));
		}

		private void LogicOnGazePositionMarkerSizeModeChanged(GazePositionMarkerSizeMode gazePositionMarkerSizeMode)
		{
			this.SetProperty(ref this._gazePositionMarkerSizeMode, gazePositionMarkerSizeMode, nameof(this.GazePositionMarkerSizeMode));
		}

		private void LogicOnGazePositionMarkerSizeChanged(int gazePositionMarkerSize)
		{
			this.SetProperty(ref this._gazePositionMarkerSize, gazePositionMarkerSize, nameof(this.GazePositionMarkerSize));
		}

		private void LogicOnGazePositionMarkerSizeGrowingSpeedChanged(int gazePositionMarkerSizeGrowingSpeed)
		{
			this.SetProperty(ref this._gazePositionMarkerSizeGrowingSpeed, gazePositionMarkerSizeGrowingSpeed, nameof(this.GazePositionMarkerSizeGrowingSpeed));
		}

		private void LogicOnIsGazePositionRecordingEnabledChanged(bool isGazePositionRecordingEnabled)
		{
			this.SetProperty(ref this._isGazePositionRecordingEnabled, isGazePositionRecordingEnabled, nameof(this.IsGazePositionRecordingEnabled));
		}

		private void LogicOnIsTimestampRecordingEnabledChanged(bool isTimestampRecordingEnabled)
		{
			this.SetProperty(ref this._isTimestampRecordingEnabled, isTimestampRecordingEnabled, nameof(this.IsTimestampRecordingEnabled));
		}

		/// <summary>
		/// Builds a single-selection dialog request that requires an existing path, preselects the
		/// current folder and starts in the user's Videos folder.
		/// </summary>
		private void SelectVideoFolderCommandOnExecute()
		{
			SelectFolderDialogServiceRequest serviceRequest = new SelectFolderDialogServiceRequest();
			serviceRequest.CheckPathExists = true;
			serviceRequest.FolderName = this.VideoFolderName;
			serviceRequest.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
			serviceRequest.Multiselect = false;

			// When no handler returns a SelectFolderDialogServiceResponse, the result is null and
			// nothing changes.
			var serviceResponse = this.RaiseServiceRequested(serviceRequest) as SelectFolderDialogServiceResponse;
			if (serviceResponse != null)
			{
				// Only an explicit true result counts; a cancelled or unset result leaves the
				// folder as it was.
				if (serviceResponse.Result == true)
				{
					// Logic is not null-checked here; the can-execute check only enables the
					// command while Logic is set. VideoFolderName updates later, through Logic's
					// notification.
					this.Logic.VideoFolderName = serviceResponse.FolderName;
				}
			}
		}

		/// <summary>
		/// Keeps the command disabled until a Logic is assigned.
		/// </summary>
		private bool SelectVideoFolderCommandOnCanExecute()
		{
			return this.Logic != null;
		}
	}
}
