// Stand-in for the host's WPF helpers (namespace Autodesk.Revit.WPFFramework, assembly
// UserInterfaceUtility): only the members that the add-in uses.
using System;
using System.Windows;
using System.Windows.Input;

namespace Autodesk.Revit.WPFFramework
{
    /// <summary>
    /// Base class of the add-in's view models; each of them raises its own PropertyChanged.
    /// </summary>
    public abstract class ViewModel
    {
    }

    /// <summary>
    /// A command that runs the given action with the command parameter.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> m_execute;

        public DelegateCommand(Action<object> execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }
    }

    /// <summary>
    /// A dialog window of the host: F1 asks the window for its context help.
    /// </summary>
    public class ChildWindow : Window
    {
        /// <summary>
        /// Opens the window's help; returns true when help was launched.
        /// </summary>
        protected virtual bool OnContextHelp()
        {
            return false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = OnContextHelp();
            }
            base.OnKeyDown(e);
        }
    }
}
