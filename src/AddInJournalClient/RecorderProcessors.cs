/*
 * Records and replays user actions on three custom WPF controls for the journaling framework. Each
 * class is bound to its control type by the JournalControl attribute. AddEventHandlers registers a
 * routed event with a handler given by method name. That handler checks that the control is
 * enabled and the journaling mode is valid, then calls Record with an action name and values. On
 * playback the public method with that action name (Select or Click) receives the values as text,
 * fetches the control through Get and applies them. Exceptions raised while recording are written
 * into the journal as comments rather than propagated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FabricationPartBrowser;
using FabricationPartBrowser.Views.Controls;
using AddInJournalClient;

namespace AddInJournalClient
{
    //Note: Automation ID is required for all Custom WPF controls; otherwise they will not be recorded or played back.
    [JournalControl(typeof(IgnoreComboBox))]
    public class WPFIgnoreComboBox : WPFJournalControl
    {
        /// <summary>
        /// Records the selected index on each selection change in a valid journaling mode, and
        /// replays it through Select.
        /// </summary>
        public override void AddEventHandlers()
        {
            // The handler is named by a string, which has to match the OnSelectionChanged method
            // below.
            AddEventHandler(Selector.SelectionChangedEvent, "OnSelectionChanged");
        }

        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                IgnoreComboBox ignoreComboCtrl = sender as IgnoreComboBox;
                if (null == ignoreComboCtrl || !ignoreComboCtrl.IsEnabled)
                    return;

                // A negative index means nothing is selected (WPF uses -1), so clearing the
                // selection is not journaled.
                if (ignoreComboCtrl.SelectedIndex < 0)
                    return;

                // The automation ID is preferred and the control's Name is the fallback; a control
                // whose resulting identifier equals "tempcbname" is never recorded.
                string senderIDOrName = System.Windows.Automation.AutomationProperties.GetAutomationId(ignoreComboCtrl);
                if (string.IsNullOrWhiteSpace(senderIDOrName))
                    senderIDOrName = ignoreComboCtrl.Name;
                if (senderIDOrName == "tempcbname")
                    return;

                if (GlobalInfo.IsValidJournalingMode())
                {
                    // Only the index is recorded, so playback restores whatever item is at the
                    // same position, not the same item.
                    Record("Select", ignoreComboCtrl.SelectedIndex);
                }
            }
            catch (Exception ex)
            {
                // Failures go into the journal as a comment, so a recording error does not escape
                // from the WPF event handler.
                JournalWriter.WriteComment(ex.ToString());
            }
        }

        public void Select(string selectedIndexText)
        {
            int selectedIndex;
            // Text that is not an integer is ignored and the selection stays as it was.
            if (!Int32.TryParse(selectedIndexText, out selectedIndex))
                return;

            IgnoreComboBox ignoreComboCtrl = Get<IgnoreComboBox>();
            if (null == ignoreComboCtrl)
                return;

            // The parsed index is assigned as is; a value of -1 clears the selection.
            ignoreComboCtrl.SelectedIndex = selectedIndex;
        }
    }

    /// <summary>
    /// Journals clicks on an MPRToggleButton and replays them by reflection.
    /// </summary>
    [JournalControl(typeof(MPRToggleButton))]
    public class WPFMPRToggleButton : WPFJournalControl
    {
        public override void AddEventHandlers()
        {
            // ButtonBase.ClickEvent is the routed click event shared by all button types,
            // ToggleButton included.
            AddEventHandler(ButtonBase.ClickEvent, "OnClick");
        }

        public void OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleButton toggleButton = sender as ToggleButton;
                if (null == toggleButton || !toggleButton.IsEnabled)
                    return;

                if (GlobalInfo.IsValidJournalingMode())
                {
                    // Only the click is recorded, not the checked state, so replay toggles from
                    // whatever state the button has at that moment.
                    Record("Click");
                }
            }
            catch (Exception ex)
            {
                JournalWriter.WriteComment(ex.ToString());
            }
        }

        public void Click()
        {
            ToggleButton toggleButton = Get<ToggleButton>();
            // Playback invokes the method named AutomationButtonBaseClick on the button by
            // reflection rather than assigning IsChecked directly.
            ReflectionUtil.Invoke(toggleButton, "AutomationButtonBaseClick");

        }
    }

    /// <summary>
    /// Journals selections in a ServiceGroupComboBox and replays them, along with group exclusion
    /// changes, by locating the group by name first and by index second.
    /// </summary>
    [JournalControl(typeof(ServiceGroupComboBox))]
    public class WPFServiceGroupComboBox : WPFJournalControl
    {
        public override void AddEventHandlers()
        {
            AddEventHandler(Selector.SelectionChangedEvent, "OnSelectionChanged");
        }

        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ServiceGroupComboBox serviceGroupBox = sender as ServiceGroupComboBox;
                if (null == serviceGroupBox || !serviceGroupBox.IsEnabled)
                    return;

                if (GlobalInfo.IsValidJournalingMode())
                {
                    // Both the index and the selected value are recorded, read back through Get
                    // rather than from sender; on replay Select uses the value for the name lookup
                    // and the index as fallback.
                    Record("Select", Get<ServiceGroupComboBox>().SelectedIndex, Get<ServiceGroupComboBox>().SelectedValue);
                }
            }
            catch (Exception ex)
            {
                JournalWriter.WriteComment(ex.ToString());
            }
        }

        /// <summary>
        /// Locate bew selected position by name first and then index as backup.
        /// </summary>
        /// <param name="groupIndex"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public int LocateGroup(string groupIndex, string groupName)
        {
            // -1 means no unique name match has been found yet.
            int newIndex = -1;
            ServiceGroupComboBox serviceGroupBox = Get<ServiceGroupComboBox>();
            for (int i = 0; i < serviceGroupBox.Items.Count; i++)
            {
                object st = serviceGroupBox.Items[i];
                // Items are compared through ToString, which for ServiceGroup items returns the
                // group Name.
                if (groupName == st.ToString())
                {
                    if (newIndex < 0)
                    {
                        newIndex = i;
                    }
                    else
                    {
                        // More than one match by name, can rely only on index.
                        newIndex = -1;
                        break;
                    }
                }
            }

            // With items named A, B, A and name A, the second match at index 2 resets the result
            // to -1, so the recorded index text is used; with name B the result is 1 whatever
            // index was recorded.
            if (newIndex < 0)
            {
                // int.Parse throws a FormatException on non-numeric text, and the parsed value is
                // returned without a range check, so callers bound it themselves.
                newIndex = int.Parse(groupIndex);
            }

            return newIndex;
        }

        /// <summary>
        /// Exclude the button service group.
        /// </summary>
        /// <param name="groupIndex"></param>
        public void ExclusionCheck(string groupIndex, string groupName)
        {
            ServiceGroupComboBox serviceGroupBox = Get<ServiceGroupComboBox>();
            if (serviceGroupBox == null)
            {
                return;
            }
            // The control is null-checked before LocateGroup, which dereferences Get's result
            // without a check.
            int index = LocateGroup(groupIndex, groupName);

            // Negative results, and indexes past the last item, are skipped.
            if (index >= 0 && index < serviceGroupBox.Items.Count)
            {
                // The change goes through ServiceGroup.IsGroupExcluded, which writes the exclusion
                // set to the underlying service; items that are not ServiceGroups are left alone.
                Fabrication.ServiceGroup serviceGroup = serviceGroupBox.Items[index] as Fabrication.ServiceGroup;
                if (serviceGroup != null) serviceGroup.IsGroupExcluded = true;
            }
        }

        /// <summary>
        /// Unexclude the button service group.
        /// </summary>
        /// <param name="groupIndex"></param>
        public void ExclusionUncheck(string groupIndex, string groupName)
        {
            ServiceGroupComboBox serviceGroupBox = Get<ServiceGroupComboBox>();
            if (serviceGroupBox == null)
            {
                return;
            }
            int index = LocateGroup(groupIndex, groupName);
            if (index >= 0 && index < serviceGroupBox.Items.Count)
            {
                Fabrication.ServiceGroup serviceGroup = serviceGroupBox.Items[index] as Fabrication.ServiceGroup;
                if (serviceGroup != null) serviceGroup.IsGroupExcluded = false;
            }
        }

        public void Select(string selectedIndex, string selectedString)
        {
            ServiceGroupComboBox serviceGroupBox = Get<ServiceGroupComboBox>();
            if (serviceGroupBox == null)
            {
                return;
            }
            int index = LocateGroup(selectedIndex, selectedString);
            // Only negative results are skipped here; any other index is assigned to SelectedIndex
            // as found.
            if (index >= 0)
            {
                serviceGroupBox.SelectedIndex = index;
            }
        }
    }
}
