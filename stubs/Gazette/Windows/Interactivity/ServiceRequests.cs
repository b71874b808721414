// Stand-in for Gazette's service requests (the MVVM library is not in the repository): what a
// view model asks its view for, and the view's answer.
using System.Windows;

namespace Gazette.Windows.Interactivity
{
    public class MessageBoxServiceRequest
    {
        public MessageBoxButton Button { get; set; }
        public string Caption { get; set; }
        public MessageBoxResult DefaultResult { get; set; }
        public MessageBoxImage Icon { get; set; }
        public string Message { get; set; }
    }

    public class MessageBoxServiceResponse
    {
        public MessageBoxResult Result { get; set; }
    }

    public enum WindowManagementAction
    {
        None,
        Show,
        Hide,
    }

    /// <summary>
    /// Show opens the window of type WindowTypeName as a dialog of the requesting view's window;
    /// Hide hides that window; a DialogResult closes it as a dialog with that result.
    /// </summary>
    public class WindowManagementServiceRequest
    {
        public WindowManagementAction Action { get; set; }
        public string WindowTypeName { get; set; }
        public bool? DialogResult { get; set; }
    }

    public class WindowManagementServiceResponse
    {
        public bool? Result { get; set; }
    }

    public class OpenFileDialogServiceRequest
    {
        public bool AddExtension { get; set; }
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; }
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public bool Multiselect { get; set; }
        public bool ReadOnlyChecked { get; set; }
        public bool RestoreDirectory { get; set; }
        public bool ShowReadOnly { get; set; }
    }

    public class OpenFileDialogServiceResponse
    {
        public bool? Result { get; set; }
        public string FileName { get; set; }
    }

    public class SelectFolderDialogServiceRequest
    {
        public bool CheckPathExists { get; set; }
        public string FolderName { get; set; }
        public string InitialDirectory { get; set; }
        public bool Multiselect { get; set; }
    }

    public class SelectFolderDialogServiceResponse
    {
        public bool? Result { get; set; }
        public string FolderName { get; set; }
    }
}
