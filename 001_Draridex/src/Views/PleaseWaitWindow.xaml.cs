using System.Windows;
using Draridex.ViewModels;
using Gazette.Windows.Interactivity;

namespace Draridex.Views
{
    /// <summary>
    /// Shown modally while its view model's task runs; the view model hides it when the task ends.
    /// </summary>
    public partial class PleaseWaitWindow : Window
    {
        public PleaseWaitWindow()
        {
            InitializeComponent();
            var viewModel = (PleaseWaitWindowViewModel)DataContext;
            ViewServices.Attach(this, viewModel);
            Loaded += (sender, e) => ViewServices.Execute(viewModel.WindowOnLoadedCommand, e);
            Closing += (sender, e) => ViewServices.Execute(viewModel.WindowOnClosingCommand, e);
        }
    }
}
