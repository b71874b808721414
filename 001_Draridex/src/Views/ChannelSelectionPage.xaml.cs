using Draridex.ViewModels;
using Gazette.Windows.Interactivity;
using System.Windows;
using System.Windows.Controls;

namespace Draridex.Views
{
    /// <summary>
    /// ChannelSelectionPage.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class ChannelSelectionPage : Page
    {
        public ChannelSelectionPage()
        {
            // The markup makes the view model; the page passes its Unloaded to it and opens the
            // network media settings window it asks for.
            InitializeComponent();
            var viewModel = (ChannelSelectionPageViewModel)DataContext;
            ViewServices.Attach(this, viewModel);
            Unloaded += (sender, e) => ViewServices.Execute(viewModel.PageUnloadedCommand, e);
        }
    }
}
