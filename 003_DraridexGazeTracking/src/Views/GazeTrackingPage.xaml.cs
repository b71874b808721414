using System.Windows;
using System.Windows.Controls;

namespace Draridex.GazeTracking.Views
{
    /// <summary>
    /// GazeTrackingPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GazeTrackingPage : Page
    {
        /// <summary>
        /// Loads the XAML, which overlays both camera views in one Grid.
        /// </summary>
        public GazeTrackingPage()
        {
            InitializeComponent();
        }
    }
}
