/*
 * Journals a check box's checked state and replays it. The Checked and Unchecked handlers record
 * the parameterless actions Check and Uncheck when the box is enabled and journaling mode is
 * valid. The public Check and Uncheck methods fetch the control through Get and set IsChecked
 * directly.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AddInJournalClient;
using System.Windows;
using System.Windows.Controls;

namespace AddInJournalClient
{
    [JournalControl(typeof(FabricationPartBrowser.Views.Controls.JournalCheckBox))]
    public class WPFJournalCheckBox : WPFJournalControl
    {
        public override void AddEventHandlers()
        {
            AddEventHandler(System.Windows.Controls.Primitives.ToggleButton.CheckedEvent, "OnChecked");
            AddEventHandler(System.Windows.Controls.Primitives.ToggleButton.UncheckedEvent, "OnUnchecked");
        }

        public void OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Controls.CheckBox checkBox = sender as System.Windows.Controls.CheckBox;
                // Events from a missing or disabled check box are skipped without recording.
                if (null == checkBox || false == checkBox.IsEnabled)
                    return;

                if (FabricationPartBrowser.GlobalInfo.IsValidJournalingMode())
                {
                    Record("Check");
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to the journal as comments rather than out of the event handler.
                JournalWriter.WriteComment(ex.ToString());
            }
        }

        public void OnUnchecked(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Controls.CheckBox checkBox = sender as System.Windows.Controls.CheckBox;
                if (null == checkBox || false == checkBox.IsEnabled)
                    return;

                if (FabricationPartBrowser.GlobalInfo.IsValidJournalingMode())
                {
                    Record("Uncheck");
                }
            }
            catch (Exception ex)
            {
                JournalWriter.WriteComment(ex.ToString());
            }
        }

        /// <summary>
        /// Setting IsChecked to true raises CheckedEvent when the value changes, so OnChecked runs
        /// again during replay and records only if IsValidJournalingMode allows it.
        /// </summary>
        public void Check()
        {
            FabricationPartBrowser.Views.Controls.JournalCheckBox checkBox 
                = Get<FabricationPartBrowser.Views.Controls.JournalCheckBox>();

            checkBox.IsChecked = true;
        }

        public void Uncheck()
        {
            FabricationPartBrowser.Views.Controls.JournalCheckBox checkBox
                = Get<FabricationPartBrowser.Views.Controls.JournalCheckBox>();

            checkBox.IsChecked = false;
        }
    }
}
