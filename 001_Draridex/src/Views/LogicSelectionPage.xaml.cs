using System.Windows;
using System.Windows.Controls;

namespace Draridex.Views
{
    /// <summary>
    /// LogicSelectionPage.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class LogicSelectionPage : Page
    {
        public LogicSelectionPage()
        {
            // This page only loads its markup and adds no code of its own.
            InitializeComponent();
        }
    }
}
