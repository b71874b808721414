using Draridex.ViewModels;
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
            // This page only loads its markup and adds no code of its own.
            InitializeComponent();
        }
    }
}
