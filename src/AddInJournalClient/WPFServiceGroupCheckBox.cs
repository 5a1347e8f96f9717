/*
 * Journals the exclusion check boxes shown inside the items of a service group combo box. Each
 * Checked or Unchecked event walks up the visual tree from the check box to its ComboBoxItem. It
 * then takes the ServiceGroup bound to that item and the combo box that owns the item. It records
 * ExclusionCheck or ExclusionUncheck against that combo box with the group index and name. Any
 * missing link in that chain stops the handler without recording.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AddInJournalClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AddInJournalClient
{
    [JournalControl(typeof(FabricationPartBrowser.Views.Controls.ServiceGroupCheckBox))]
    public class WPFServiceGroupCheckBox : WPFJournalControl
    {
        public override void AddEventHandlers()
        {
            AddEventHandler(System.Windows.Controls.Primitives.ToggleButton.CheckedEvent, "OnChecked");
            AddEventHandler(System.Windows.Controls.Primitives.ToggleButton.UncheckedEvent, "OnUnchecked");
        }

        /// <summary>
        /// Starts at the element's visual parent, not the element itself, and climbs until the
        /// first ancestor of type T. For a chain CheckBox, Grid, ComboBoxItem it returns the
        /// ComboBoxItem. Reaching the root, where GetParent returns null, ends the loop with
        /// default(T), which is null because T is a reference type.
        /// </summary>
        private static T FindParent<T>(DependencyObject childElement) where T : DependencyObject
        {
            T parentElement = default(T);
            DependencyObject parent = VisualTreeHelper.GetParent(childElement);
            while (null != parent && null == parentElement)
            {
                T t = parent as T;
                if (null != t)
                {
                    parentElement = t;
                }
                else
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }
            return parentElement;
        }
        public void OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Controls.CheckBox checkBox = sender as System.Windows.Controls.CheckBox;
                if (null == checkBox || false == checkBox.IsEnabled)
                    return;

                System.Windows.Controls.ComboBoxItem cbi = FindParent<System.Windows.Controls.ComboBoxItem>(checkBox);
                if (null == cbi)
                    return;

                // The item's DataContext is its bound data object; anything other than a
                // ServiceGroup is ignored.
                Fabrication.ServiceGroup serviceGroup = cbi.DataContext as Fabrication.ServiceGroup;
                if (null == serviceGroup)
                    return;

                // ItemsControlFromItemContainer returns the ItemsControl that generated this
                // container; an owner of any other type casts to null and stops here.
                FabricationPartBrowser.Views.Controls.ServiceGroupComboBox comboBox =
                    ItemsControl.ItemsControlFromItemContainer(cbi) as FabricationPartBrowser.Views.Controls.ServiceGroupComboBox;

                if (null == comboBox)
                    return;

                if (FabricationPartBrowser.GlobalInfo.IsValidJournalingMode())
                {
                    // The action is recorded on the combo box rather than on this check box, with
                    // the group index converted to text ahead of the name.
                    Record(comboBox, "ExclusionCheck", new object[] { serviceGroup.GroupIndex.ToString(), serviceGroup.Name });
                }
            }
            catch (Exception ex)
            {
                JournalWriter.WriteComment(ex.ToString());
            }
        }

        /// <summary>
        /// Mirrors OnChecked, recording ExclusionUncheck instead.
        /// </summary>
        public void OnUnchecked(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Controls.CheckBox checkBox = sender as System.Windows.Controls.CheckBox;
                if (null == checkBox || false == checkBox.IsEnabled)
                    return;

                System.Windows.Controls.ComboBoxItem cbi = FindParent<System.Windows.Controls.ComboBoxItem>(checkBox);
                if (null == cbi)
                    return;

                Fabrication.ServiceGroup serviceGroup = cbi.DataContext as Fabrication.ServiceGroup;
                if (null == serviceGroup)
                    return;

                FabricationPartBrowser.Views.Controls.ServiceGroupComboBox comboBox =
                    ItemsControl.ItemsControlFromItemContainer(cbi) as FabricationPartBrowser.Views.Controls.ServiceGroupComboBox;

                if (null == comboBox)
                    return;

                if (FabricationPartBrowser.GlobalInfo.IsValidJournalingMode())
                {
                    Record(comboBox, "ExclusionUncheck", new object[] { serviceGroup.GroupIndex.ToString(), serviceGroup.Name });
                }
            }
            catch (Exception ex)
            {
                JournalWriter.WriteComment(ex.ToString());
            }
        }
    }
}
