using System.Windows.Controls;

namespace Draridex.GazeTracking.Views
{
    public partial class CalibrationPage : Page
    {
        public CalibrationPage()
        {
            InitializeComponent();
        }
    }
}
