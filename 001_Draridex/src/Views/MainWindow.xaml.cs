using System.Windows;
using Draridex.ViewModels;
using Gazette.Windows.Interactivity;

namespace Draridex.Views
{
    /// <summary>
    /// The program's main window: its events go to its view model's commands, and it answers the
    /// view model's requests (the exit confirmation).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var viewModel = (MainWindowViewModel)DataContext;
            ViewServices.Attach(this, viewModel);
            Loaded += (sender, e) => ViewServices.Execute(viewModel.WindowLoadedCommand, e);
            Closing += (sender, e) => ViewServices.Execute(viewModel.WindowClosingCommand, e);
            Closed += (sender, e) => ViewServices.Execute(viewModel.WindowClosedCommand, e);
            Unloaded += (sender, e) => ViewServices.Execute(viewModel.WindowUnloadedCommand, e);
        }
    }
}
