/*
 * User control for the services swap-out panel, with its DataContext taken from the services
 * swap-out view model held in ViewModelStore. Mouse-leave, combo selection-changed and list item
 * mouse-enter events each run a command on that view model, passing the sender as the command
 * parameter. When the list view is resized, its two columns split the available width evenly,
 * leaving room for the vertical scroll bar when it is showing.
 */
using System.Windows;
using System.Windows.Controls;
using FabricationPartBrowser.ViewModels;

namespace FabricationPartBrowser
{
    /// <summary>
    /// Interaction logic for FabPartSwapOutServices.xaml
    /// </summary>
    public partial class FabPartSwapOutServicesUserControl : UserControl
    {
        public FabPartSwapOutServicesUserControl()
        {
            InitializeComponent();
            this.DataContext = ViewModelStore.Instance.FabPartSwapOutServicesViewModel;
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The sender is passed on so the command can see which control raised the event.
            ViewModelStore.Instance.FabPartSwapOutServicesViewModel.OnUserControlMouseLeaveCommand.Execute(sender);
        }

        private void SwapOutComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModelStore.Instance.FabPartSwapOutServicesViewModel.OnSwapOutComboSelectionChangedCommand.Execute(sender);
        }

        private void SwapOutPartTypeListViewItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ViewModelStore.Instance.FabPartSwapOutServicesViewModel.OnInlineFittingsListViewItemMouseEnterCommand.Execute(sender);
        }

        /// <summary>
        /// Perform the appropriate action when the size of the list view changes.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event's arguments.</param>
        private void SwapOutPartTypeListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The sender must be a ListView whose View is a GridView with at least two columns.
            ListView listView = sender as ListView;
            GridView gridView = listView.View as GridView;
            
            double vscrollWidthNeeded = 0;
            ScrollViewer sv = FabPartUtility.GetChildOfType<ScrollViewer>(listView);
            if (sv != null)
            {
                // Only a scroll bar that is actually showing reduces the width, so the columns
                // don't leave an empty gap when it is hidden.
                if (sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    vscrollWidthNeeded = SystemParameters.VerticalScrollBarWidth;
                }
            }

            // Example: a list 400 wide with a visible 17-wide scroll bar gives 383, so each column
            // gets 191.5.
            double workingWidth = listView.ActualWidth - vscrollWidthNeeded;
            // If the list is narrower than the scroll bar, the column widths are left unchanged.
            if (workingWidth >= 0.0)
            {
                gridView.Columns[0].Width = workingWidth * 0.50;
                gridView.Columns[1].Width = workingWidth * 0.50;
            }
        }
    }
}
