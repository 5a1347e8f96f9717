using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FabricationPartBrowser.Views.Controls
{
    /// <summary>
    /// Custom GridViewColumnHeader that doesn't allow reziing.
    /// </summary>
    public class GridViewColumnHeaderNoResize : GridViewColumnHeader
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GridViewColumnHeaderNoResize()
        {
            // The gripper is part of the template, so it can only be found once the control has
            // loaded.
            this.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(this.OnLoad));
        }

        /// <summary>
        /// Called when our "Loaded" event is fired.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event's arguments.</param>
        public void OnLoad(object sender, RoutedEventArgs e)
        {
            // The template isn't populated until it is loaded.
            if (this.Template == null)
            {
                return;
            }

            // This makes the resize handler invisible.
            Thumb ctrl = this.Template.FindName("PART_HeaderGripper", this) as Thumb;
            if (ctrl == null)
            {
                return;
            }
            ctrl.Visibility = Visibility.Hidden;
        } // End OnLoad.
    }
}
