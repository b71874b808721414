/*
 * Drives the main window by mirroring MainDataModel's WindowState and SelectedLogic into its own
 * properties. From the selected logic's status it picks which page URI to show, and it builds the
 * title from assembly attributes. Attaching a model detaches the old one, resets the mirrored
 * state, copies the new values and then subscribes. The lifecycle commands run in window order:
 * closing asks for confirmation through a service request, closed resets the logic and saves
 * settings, and unloaded detaches the model and shuts the application down.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Gazette.ComponentModel;
using Gazette.Windows.Input;
using Gazette.Windows.Interactivity;
using Draridex.DataModels;
using Draridex.Framework;
using WindowState = System.Windows.WindowState;
namespace Draridex.ViewModels
{
    public class MainWindowViewModel
        : ViewModelBase
    {
        private MainDataModel _mainDataModel;
        private string _title;
        private WindowState _windowState;
        private Logic _selectedLogic;
        private Uri _currentPage;

        private RelayCommand<RoutedEventArgs> _windowLoadedCommand;
        private RelayCommand<CancelEventArgs> _windowClosingCommand;
        private RelayCommand<EventArgs> _windowClosedCommand;
        private RelayCommand<RoutedEventArgs> _windowUnloadedCommand;

        public MainDataModel MainDataModel
        {
            get { return _mainDataModel; }
            set
            {
                // Captured before SetProperty replaces the field, because the old model is needed
                // to remove the handler; otherwise the old model would keep updating this view
                // model.
                var oldMainDataModel = MainDataModel;
                if (SetProperty(ref _mainDataModel, value))
                {
                    if (oldMainDataModel != null)
                    {
                        oldMainDataModel.PropertyChanged -= MainDataModelOnPropertyChanged;
                        // Reusing the live-update handlers to clear state also unsubscribes from
                        // the old model's logic and, if one was selected, returns the page to the
                        // logic selection page and the title to the entry assembly only.
                        MainDataModelOnSelectedLogicChanged(null);
                        MainDataModelOnWindowStateChanged(WindowState.Normal);
                    }

                    if (MainDataModel != null)
                    {
                        // The new model's current values are copied before subscribing, so the
                        // view is correct at once rather than after the model's next change.
                        MainDataModelOnWindowStateChanged(MainDataModel.WindowState);
                        MainDataModelOnSelectedLogicChanged(MainDataModel.SelectedLogic);
                        MainDataModel.PropertyChanged += MainDataModelOnPropertyChanged;
                    }

                    // All four commands can execute only while a model is attached, so their
                    // enabled state is refreshed on every model change.
                    _windowLoadedCommand.RaiseCanExecuteChanged();
                    _windowClosingCommand.RaiseCanExecuteChanged();
                    _windowClosedCommand.RaiseCanExecuteChanged();
                    _windowUnloadedCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string Title
        {
            get { return _title; }
            private set
            {
                SetProperty(ref _title, value);
            }
        }

        public WindowState WindowState
        {
            get { return _windowState; }
            // The setter only forwards to the model; _windowState changes later, when the model
            // raises PropertyChanged for WindowState. With no model attached, the value is dropped
            // and the getter keeps its old value.
            set 
            {
                if (MainDataModel != null)
                {
                    MainDataModel.WindowState = value;
                }
            }
        }

        public Logic SelectedLogic
        {
            get { return _selectedLogic; }
            private set
            {
                var oldSelectedLogic = SelectedLogic;
                if (SetProperty(ref _selectedLogic, value))
                {
                    if (oldSelectedLogic != null)
                    {
                        oldSelectedLogic.PropertyChanged -= SelectedLogicOnPropertyChanged;
                        // Falls back to the logic selection page; if a new logic follows, the next
                        // block replaces this page.
                        UpdateCurrentPage(null);
                    }

                    if (SelectedLogic != null)
                    {
                        UpdateCurrentPage(SelectedLogic);
                        SelectedLogic.PropertyChanged += SelectedLogicOnPropertyChanged;
                    }

                    // The title is rebuilt on every logic change because it includes the selected
                    // logic's assembly title and version.
                    UpdateTitle();
                }
            }
        }

        public Uri CurrentPage
        {
            get { return _currentPage; }
            private set 
            {
                SetProperty(ref _currentPage, value);
            }
        }

        public ICommand WindowLoadedCommand
        {
            get { return _windowLoadedCommand; }
        }

        public ICommand WindowClosingCommand
        {
            get { return _windowClosingCommand; }
        }

        public ICommand WindowClosedCommand
        {
            get { return _windowClosedCommand; }
        }

        public ICommand WindowUnloadedCommand
        {
            get { return _windowUnloadedCommand; }
        }

        public MainWindowViewModel()
        {
            _windowLoadedCommand = new RelayCommand<RoutedEventArgs>(WindowLoadedCommandOnExecute, WindowLoadedCommandOnCanExecute);
            _windowClosingCommand = new RelayCommand<CancelEventArgs>(WindowClosingCommandOnExecute, WindowClosingCommandOnCanExecute);
            _windowClosedCommand = new RelayCommand<EventArgs>(WindowClosedCommandOnExecute, WindowClosedCommandOnCanExecute);
            _windowUnloadedCommand = new RelayCommand<RoutedEventArgs>(WindowUnloadedCommandOnExecute, WindowUnloadedCommandOnCanExecute);

            // With no model or logic yet, the title shows only the entry assembly and the page is
            // the logic selection page.
            UpdateTitle();
            UpdateCurrentPage(null);
        }

        private void MainDataModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is MainDataModel mainDataModel)
            {
                switch (e.PropertyName)
                {
                    case nameof(MainDataModel.WindowState):
                        MainDataModelOnWindowStateChanged(mainDataModel.WindowState);
                        break;
                    case nameof(MainDataModel.SelectedLogic):
                        MainDataModelOnSelectedLogicChanged(mainDataModel.SelectedLogic);
                        break;
                }
            }
        }

        private void MainDataModelOnWindowStateChanged(WindowState windowState)
        {
            // Writes the backing field directly and names WindowState for the notification,
            // because the public setter sends values back to the model instead of storing them.
            SetProperty(ref _windowState, windowState, nameof(WindowState));
        }

        private void MainDataModelOnSelectedLogicChanged(Logic selectedLogic)
        {
            // Goes through the private setter so the handler moves to the new logic and the page
            // and title are updated.
            SelectedLogic = selectedLogic;
        }

        private void SelectedLogicOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Logic logic)
            {
                switch (e.PropertyName)
                {
                    // Both a status change and a new page from the logic can alter which page is
                    // shown, so either one recomputes it.
                    case nameof(Logic.Status):
                        UpdateCurrentPage(logic);
                        break;
                    case nameof(Logic.CurrentPage):
                        UpdateCurrentPage(logic);
                        break;
                }
            }
        }

        private void UpdateTitle()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            var entryAssemblyTitleAttribute = entryAssembly.GetCustomAttribute<AssemblyTitleAttribute>();
            var entryAssemblyVersionAttribute = entryAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            var title = string.Format("{0} ({1})", entryAssemblyTitleAttribute.Title, entryAssemblyVersionAttribute.Version);

            if (SelectedLogic != null)
            {
                var selectedLogicAssembly = SelectedLogic.GetType().Assembly;
                var selectedLogicAssemblyTitleAttribute = selectedLogicAssembly.GetCustomAttribute<AssemblyTitleAttribute>();
                var selectedLogicAssemblyVersionAttribute = selectedLogicAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>();

                title += string.Format(" - {0} ({1})", selectedLogicAssemblyTitleAttribute.Title, selectedLogicAssemblyVersionAttribute.Version);
            }

            Title = title;
        }

        private void UpdateCurrentPage(Logic logic)
        {
            // A missing logic or a Startup status shows the logic selection page, and Selected
            // shows the channel selection page. Any other status shows the page the logic itself
            // supplies. The first two are relative pack URIs into the Draridex assembly's Views
            // folder.
            if (logic == null || logic.Status == LogicStatus.Startup)
                CurrentPage = new Uri("/Draridex;component/Views/LogicSelectionPage.xaml", UriKind.Relative);
            else if (logic.Status == LogicStatus.Selected)
                CurrentPage = new Uri("/Draridex;component/Views/ChannelSelectionPage.xaml", UriKind.Relative);
            else
                CurrentPage = logic.CurrentPage;
        }

        private void WindowLoadedCommandOnExecute(RoutedEventArgs e)
        {
        }

        private bool WindowLoadedCommandOnCanExecute(RoutedEventArgs e)
        {
            return MainDataModel != null;
        }

        private void WindowClosingCommandOnExecute(CancelEventArgs e)
        {
            var messageBoxServiceRequest = new MessageBoxServiceRequest();
            messageBoxServiceRequest.Button = MessageBoxButton.YesNo;
            messageBoxServiceRequest.Caption = Properties.Resources.ConfirmationMessageBoxCaption;
            messageBoxServiceRequest.DefaultResult = MessageBoxResult.Yes;
            messageBoxServiceRequest.Icon = MessageBoxImage.Question;
            messageBoxServiceRequest.Message = Properties.Resources.ExitConfirmationMessage;

            // Cancel is set before asking, so the window stays open unless the service returns a
            // MessageBoxServiceResponse whose result is Yes; a missing response or a No keeps it
            // open.
            e.Cancel = true;

            var messageBoxServiceResponse = RaiseServiceRequested(messageBoxServiceRequest) as MessageBoxServiceResponse;
            if (messageBoxServiceResponse != null && messageBoxServiceResponse.Result == MessageBoxResult.Yes)
            {
                e.Cancel = false;
            }
        }

        private bool WindowClosingCommandOnCanExecute(CancelEventArgs e)
        {
            return MainDataModel != null;
        }

        private void WindowClosedCommandOnExecute(EventArgs e)
        {
            // If the logic raises a change for Status, the subscribed handler also moves
            // CurrentPage back to the logic selection page before the settings are saved.
            if (MainDataModel.SelectedLogic != null)
                MainDataModel.SelectedLogic.Status = LogicStatus.Startup;

            MainDataModel.SaveSettings();
        }

        private bool WindowClosedCommandOnCanExecute(EventArgs e)
        {
            return MainDataModel != null;
        }

        private void WindowUnloadedCommandOnExecute(RoutedEventArgs e)
        {
            // A local copy is kept because clearing the property detaches the handlers, resets the
            // mirrored state and disables all four commands, after which MainDataModel is null.
            var mainDataModel = MainDataModel;
            MainDataModel = null;

            // The handler on the model is already removed at this point, so clearing its logic no
            // longer changes this view model.
            if (mainDataModel.SelectedLogic != null)
                mainDataModel.SelectedLogic = null;

            Application.Current.Shutdown();
        }

        private bool WindowUnloadedCommandOnCanExecute(RoutedEventArgs e)
        {
            return MainDataModel != null;
        }
    }
}
