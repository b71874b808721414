using System.Windows;
using Draridex.ViewModels;
using Gazette.Windows.Interactivity;

namespace Draridex.Views
{
    /// <summary>
    /// The network media server dialog, opened modally by the channel page; its view model's OK
    /// asks it to close with a true dialog result, Cancel closes it.
    /// </summary>
    public partial class NetworkMediaSettingsWindow : Window
    {
        public NetworkMediaSettingsWindow()
        {
            InitializeComponent();
            var viewModel = (NetworkMediaSettingsWindowViewModel)DataContext;
            ViewServices.Attach(this, viewModel);
            Unloaded += (sender, e) => ViewServices.Execute(viewModel.WindowUnloadedCommand, e);
        }
    }
}
