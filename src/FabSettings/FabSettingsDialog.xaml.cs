/*
 * Settings dialog that hosts a fabrication configuration control and a route-fill settings control
 * in two content areas. It removes the maximize box and the resize style once it has loaded. OK
 * marks the configuration control's close as handled, closes the window, and then forwards the
 * click to both hosted controls; Cancel only closes. OnClosing hands over to the configuration
 * control's HandleDialogClose, and Help opens the dialog's help topic.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FabricationPartBrowser;
using Fabrication;
using Autodesk.Revit.WPFFramework;
using System.Windows.Controls.Primitives;

namespace FabSettings
{
    /// <summary>
    /// Interaction logic for FabSettingsDialog.xaml
    /// </summary>
    public partial class FabSettingsDialog : ChildWindow
    {
        /// <summary>
        /// Kept as fields so OK_Click and HandleDialogClose reach the same instances that were
        /// placed into the dialog's content areas.
        /// </summary>
        FabricationConfigurationUserControl fabricationConfigurationUserControl;
        FabPartRouteFillSettingsUserControl fabPartRouteFillSettingsUserControl;

        /// <summary>
        /// Win32 calls used by DisableMaxmizebox to read and change the window style and then
        /// refresh the frame.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        public FabSettingsDialog(Document doc)
        {
            InitializeComponent();
            // The configuration control receives the Revit document; the route-fill control is
            // created without one.
            fabricationConfigurationUserControl = new FabricationConfigurationUserControl(doc);
            FabConfigurationUserControl.Content = fabricationConfigurationUserControl;
            fabPartRouteFillSettingsUserControl = new FabPartRouteFillSettingsUserControl();
            this.FabPartRouteFillSettingsUserControl.Content = fabPartRouteFillSettingsUserControl;
        }

        /// <summary>
        /// A window handle only exists once the window is shown, so the style change is made on
        /// load rather than in the constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Disable the "maximize" button.
            DisableMaxmizebox(true);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // OnContextHelp returns true, so the click is marked handled and does not route any
            // further.
            e.Handled = OnContextHelp();
        }

        /// <summary>
        /// Open context help for this Dialog when the Help button is clicked.
        /// </summary>
        /// <returns>True when the help has been launched.</returns>
        protected override bool OnContextHelp()
        {
            ContextualHelp help = new ContextualHelp(ContextualHelpType.ChmFile, "HDialog_FabSettingsDlg");
            help.Launch();
            return true;
        }

        /// <summary>
        /// Event detail after click OK button.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close, so the flag already holds when closing reaches HandleDialogClose
            // on this control.
            fabricationConfigurationUserControl.mDialogCloseHandled = true;
            // Close dialog
            this.Close();
            // The hosted controls get the OK click only after Close has returned.
            fabricationConfigurationUserControl.OK_Click(sender, e); 
            fabPartRouteFillSettingsUserControl.OK_Click(sender, e); 
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HandleDialogClose()
        {
                fabricationConfigurationUserControl.HandleDialogClose();
        }

        /// <summary>
        /// to disable window's maximize button
        /// </summary>
        /// <param name="isDisable"></param>
        private void DisableMaxmizebox(bool isDisable)
        {
            // Window's handle
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // window style index
            int windowStyleIndex = -16;

            // window style value
            int maximizeboxStyle = 0x10000;
            // This flag is cleared together with the maximize box when isDisable is true and set
            // together with it otherwise.
            int disableResizeStyle = 0x40000;

            UInt32 SWP_NOSIZE = 0x0001;
            UInt32 SWP_NOMOVE = 0x0002;
            UInt32 SWP_FRAMECHANGED = 0x0020;

            // The current style is read first so that only these two bits change and every other
            // style bit is kept; for example, 0x00070000 becomes 0x00020000 after both are
            // cleared.
            int windowStyle = GetWindowLong(hWnd, windowStyleIndex);

            if (isDisable == true)
            {
                windowStyle &= ~maximizeboxStyle;
                windowStyle &= ~disableResizeStyle;
            }
            else
            {
                windowStyle |= maximizeboxStyle;
                windowStyle |= disableResizeStyle;
            }

            SetWindowLong(hWnd, windowStyleIndex, windowStyle);
            // A style change made with SetWindowLong only appears once the frame is recalculated;
            // SWP_FRAMECHANGED requests that, while NOSIZE and NOMOVE make the zero position and
            // size arguments ignored.
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_FRAMECHANGED);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            HandleDialogClose();
        }

    }
}
