using System.Windows;

namespace Draridex.GazeTracking.Views
{
    /// <summary>
    /// SettingsWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Loads the XAML. The window declares no content or settings.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();
        }
    }
}
