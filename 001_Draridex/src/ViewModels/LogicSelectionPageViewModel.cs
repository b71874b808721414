/*
 * Mirrors a MainDataModel's Logics and SelectedLogic for a logic selection page. When a model is
 * attached, its values are copied and its PropertyChanged is followed. Change notifications raised
 * on other threads are re-queued onto the application dispatcher that the constructor captures.
 * Choosing a Logic in the view writes the choice to the model, and the local value only changes
 * when the model reports it back. DetermineCommand then advances the chosen Logic's Status.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Draridex.DataModels;
using Draridex.Framework;
using Gazette.ComponentModel;
using Gazette.Windows.Input;

namespace Draridex.ViewModels
{
    public class LogicSelectionPageViewModel : ViewModelBase
    {
        private MainDataModel _mainDataModel;
        private ObservableCollection<Logic> _logics;
        private Logic _selectedLogic;
        private readonly RelayCommand<RoutedEventArgs> _pageUnloadedCommand;
        private readonly RelayCommand _determineCommand;

        public MainDataModel MainDataModel
        {
            get { return _mainDataModel; }
            set
            {
                var currentMainDataModel = MainDataModel;
                if (SetProperty(ref _mainDataModel, value))
                {
                    if (currentMainDataModel is not null)
                    {
                        currentMainDataModel.PropertyChanged -= MainDataModelOnPropertyChanged;
                        // SelectedLogic is cleared before Logics, which is the reverse of the
                        // attach order below.
                        MainDataModelOnSelectedLogicChanged(null);
                        MainDataModelOnLogicsChanged(null);
                    }
                    
                    if (MainDataModel is not null)
                    {
                        MainDataModelOnLogicsChanged(MainDataModel.Logics);
                        MainDataModelOnSelectedLogicChanged(MainDataModel.SelectedLogic);
                        MainDataModel.PropertyChanged += MainDataModelOnPropertyChanged;
                    }
                    
                    _pageUnloadedCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ObservableCollection<Logic> Logics
        {
            get { return _logics; }
            private set { SetProperty(ref _logics, value); }
        }

        public Logic SelectedLogic
        {
            get { return _selectedLogic; }
            // The setter only forwards the value to the model, and the field is updated by
            // MainDataModelOnSelectedLogicChanged when the model raises PropertyChanged. With no
            // model attached, the assignment is discarded.
            set
            {
                if (MainDataModel is not null)
                {
                    MainDataModel.SelectedLogic = value;
                }
            }
        }

        public ICommand PageUnloadedCommand
        {
            get { return _pageUnloadedCommand; }
        }

        public ICommand DetermineCommand
        {
            get { return _determineCommand; }
        }

        public LogicSelectionPageViewModel()
        {
            // Application.Current must exist when this constructor runs, because its dispatcher is
            // used to marshal later notifications.
            Dispatcher = Application.Current.Dispatcher;
            _pageUnloadedCommand = new RelayCommand<RoutedEventArgs>(PageUnloadedCommandOnExecute, PageUnloadedCommandOnCanExecute);
            _determineCommand = new RelayCommand(DetermineCommandOnExecute, DetermineCommandOnCanExecute);
        }

        private Dispatcher Dispatcher { get; }

        private void MainDataModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Equals(Dispatcher.Thread, Thread.CurrentThread))
            {
                // Comparing the sender with the attached model drops notifications from a model
                // that has been detached, including notifications queued through BeginInvoke
                // before the detach.
                if (sender is MainDataModel mainDataModel && mainDataModel == MainDataModel)
                {
                    switch (e.PropertyName)
                    {
                        case nameof(MainDataModel.Logics):
                        {
                            MainDataModelOnLogicsChanged(mainDataModel.Logics);
                            break;
                        }
                
                        case nameof(MainDataModel.SelectedLogic):
                        {
                            MainDataModelOnSelectedLogicChanged(mainDataModel.SelectedLogic);
                            break;
                        }
                    }
                }
            }
            else
            {
                // BeginInvoke queues the same handler asynchronously, so the change is applied
                // after the raising thread moves on; the values are read again on the UI thread at
                // that point, and only while that model is still the attached one.
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(MainDataModelOnPropertyChanged), sender, e);
            }
        }

        private void MainDataModelOnLogicsChanged(ObservableCollection<Logic> logics)
        {
            Logics = logics;
        }
        
        private void MainDataModelOnSelectedLogicChanged(Logic selectedLogic)
        {
            // Writes the field directly, because the public setter only forwards to the model.
            if (SetProperty(ref _selectedLogic, selectedLogic))
            {
                _determineCommand.RaiseCanExecuteChanged();
            }
        }
        
        private void PageUnloadedCommandOnExecute(RoutedEventArgs e)
        {
            MainDataModel = null;
        }
        
        private bool PageUnloadedCommandOnCanExecute(RoutedEventArgs e)
        {
            return MainDataModel is not null;
        }

        private void DetermineCommandOnExecute()
        {
            // A Logic with three channels moves to ChannelSelection, and one with zero channels
            // skips that page and goes straight to Running.
            SelectedLogic.Status = 0 < SelectedLogic.Channels.Count ? LogicStatus.ChannelSelection : LogicStatus.Running;
        }

        private bool DetermineCommandOnCanExecute()
        {
            return MainDataModel is not null && SelectedLogic is not null;
        }
    }
}
