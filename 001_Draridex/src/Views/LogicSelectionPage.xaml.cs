using System.Windows;
using System.Windows.Controls;
using Draridex.ViewModels;
using Gazette.Windows.Interactivity;

namespace Draridex.Views
{
    /// <summary>
    /// LogicSelectionPage.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class LogicSelectionPage : Page
    {
        public LogicSelectionPage()
        {
            // The markup makes the view model; the page passes its Unloaded to it.
            InitializeComponent();
            var viewModel = (LogicSelectionPageViewModel)DataContext;
            Unloaded += (sender, e) => ViewServices.Execute(viewModel.PageUnloadedCommand, e);
        }
    }
}
