// Stand-in for the view side of Gazette's service requests (the MVVM library is not in the
// repository): every view of the program answers its view model's requests through this class.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Gazette.ComponentModel;
using Microsoft.Win32;

namespace Gazette.Windows.Interactivity
{
    public static class ViewServices
    {
        /// <summary>
        /// Lets the view answer the requests that its view model raises.
        /// </summary>
        public static void Attach(FrameworkElement view, ViewModelBase viewModel)
        {
            viewModel.ServiceRequested += (sender, e) => e.Response = Answer(view, e.Request);
        }

        /// <summary>
        /// Runs a view model's command for a view event when the command allows it.
        /// </summary>
        public static void Execute(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        private static object Answer(FrameworkElement view, object request)
        {
            var owner = view as Window ?? Window.GetWindow(view);
            switch (request)
            {
                case MessageBoxServiceRequest messageBox:
                    return new MessageBoxServiceResponse
                    {
                        Result = owner != null
                            ? MessageBox.Show(owner, messageBox.Message, messageBox.Caption, messageBox.Button, messageBox.Icon, messageBox.DefaultResult)
                            : MessageBox.Show(messageBox.Message, messageBox.Caption, messageBox.Button, messageBox.Icon, messageBox.DefaultResult)
                    };
                case WindowManagementServiceRequest window:
                    return AnswerWindowManagement(owner, window);
                case OpenFileDialogServiceRequest openFile:
                {
                    var dialog = new OpenFileDialog
                    {
                        AddExtension = openFile.AddExtension,
                        CheckFileExists = openFile.CheckFileExists,
                        CheckPathExists = openFile.CheckPathExists,
                        DefaultExt = openFile.DefaultExt,
                        Filter = openFile.Filter,
                        InitialDirectory = openFile.InitialDirectory,
                        Multiselect = openFile.Multiselect,
                        ReadOnlyChecked = openFile.ReadOnlyChecked,
                        RestoreDirectory = openFile.RestoreDirectory,
                        ShowReadOnly = openFile.ShowReadOnly
                    };
                    var result = dialog.ShowDialog(owner);
                    return new OpenFileDialogServiceResponse { Result = result, FileName = dialog.FileName };
                }
                case SelectFolderDialogServiceRequest selectFolder:
                {
                    var dialog = new OpenFolderDialog
                    {
                        FolderName = selectFolder.FolderName,
                        InitialDirectory = selectFolder.InitialDirectory,
                        Multiselect = selectFolder.Multiselect
                    };
                    var result = dialog.ShowDialog(owner);
                    return new SelectFolderDialogServiceResponse { Result = result, FolderName = dialog.FolderName };
                }
                default:
                    return null;
            }
        }

        private static WindowManagementServiceResponse AnswerWindowManagement(Window owner, WindowManagementServiceRequest request)
        {
            var response = new WindowManagementServiceResponse();
            switch (request.Action)
            {
                case WindowManagementAction.Show:
                    var type = AppDomain.CurrentDomain.GetAssemblies()
                        .Select(assembly => assembly.GetType(request.WindowTypeName))
                        .FirstOrDefault(found => found != null);
                    if (type != null && Activator.CreateInstance(type) is Window window)
                    {
                        window.Owner = owner;
                        response.Result = window.ShowDialog();
                    }
                    break;
                case WindowManagementAction.Hide:
                    owner?.Hide();
                    break;
                default:
                    if (owner != null && request.DialogResult.HasValue)
                    {
                        owner.DialogResult = request.DialogResult;
                        response.Result = request.DialogResult;
                    }
                    break;
            }

            return response;
        }
    }
}
