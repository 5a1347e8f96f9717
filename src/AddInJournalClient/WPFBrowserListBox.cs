/*
 * Journals and replays user actions on a WPF list box in the fabrication part browser.
 * AddEventHandlers hooks the selection-changed, left-mouse-up and key-down events by handler name.
 * Each handler turns the current selection into pairs of item index and item text and passes them
 * to Record under an action name. MouseLeftButtonUp and KeyDownEnter take those pairs back as
 * strings and reselect the first pair in a single-selection list. They then forward a selected
 * service button straight to the part operation.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AddInJournalClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AddInJournalClient
{
    /// <summary>
    /// Bound through the JournalControl attribute to the WPF ListBox type, so this journaling logic
    /// applies to list boxes.
    /// </summary>
    [JournalControl(typeof(System.Windows.Controls.ListBox))]
    public class WPFBrowserListBox : WPFJournalListBox
    {
        /// <summary>
        /// Registers three routed events; each string names a public handler method defined below
        /// in this class.
        /// </summary>
        public override void AddEventHandlers()
        {
            AddEventHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, "OnSelectionChanged");
            AddEventHandler(UIElement.MouseLeftButtonUpEvent, "OnMouseLeftButtonUp");
            AddEventHandler(UIElement.KeyDownEvent, "OnKeyDownEvent");
        }

        /// <summary>
        /// Records the whole selection as alternating index and text entries. For example, two
        /// selected items at positions 3 and 7 give {3, text3, 7, text7}. The index comes from
        /// Items.IndexOf and the text from each item's ToString.
        /// </summary>
        public void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Controls.ListBox listBox = sender as System.Windows.Controls.ListBox;
                // Events from a missing or disabled list box are ignored and record nothing.
                if (null == listBox || false == listBox.IsEnabled)
                    return;

                // Unlike the mouse and key handlers, selection changes are recorded only while
                // IsControlFocused(true) holds.
                if (IsControlFocused(true))
                {
                    if (FabricationPartBrowser.GlobalInfo.IsValidJournalingMode())
                    {
                        object[] items = new object[2 * listBox.SelectedItems.Count];

                        int index = 0;

                        for (int i = 0; i < listBox.SelectedItems.Count; i++)
                        {
                            int itemIdx = listBox.Items.IndexOf(listBox.SelectedItems[i]);
                            string item = listBox.SelectedItems[i].ToString();

                            items[index++] = itemIdx;
                            items[index++] = item;
                        }

                        // The array has two slots per selected item, so index stays zero only when
                        // nothing is selected, as after a deselect, and then nothing is recorded.
                        if (index > 0)
                        {
                            Record("SelectItems", items);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are written into the journal as a comment instead of escaping the WPF
                // event handler.
                JournalWriter.WriteComment(ex.ToString());
            }
        }

        /// <summary>
        /// Records the current selection on a left-button release under MouseLeftButtonUp, using
        /// the same index and text pairs as OnSelectionChanged.
        /// </summary>
        public void OnMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            try
            {
                System.Windows.Controls.ListBox listBox = sender as System.Windows.Controls.ListBox;
                if (null == listBox || false == listBox.IsEnabled)
                    return;

                if (FabricationPartBrowser.GlobalInfo.IsValidJournalingMode())
                {
                    // Releasing the button with nothing selected records nothing.
                    if (listBox.SelectedItems.Count == 0)
                    {
                        return;
                    }

                    object[] items = new object[2 * listBox.SelectedItems.Count];

                    int count = 0;

                    for (int i = 0; i < listBox.SelectedItems.Count; i++)
                    {
                        int itemIdx = listBox.Items.IndexOf(listBox.SelectedItems[i]);
                        string item = listBox.SelectedItems[i].ToString();

                        items[count++] = itemIdx;
                        items[count++] = item;
                    }

                    if (count > 0)
                    {
                        Record("MouseLeftButtonUp", items);
                    }
                }
            }
            catch (Exception ex)
            {
                JournalWriter.WriteComment(ex.ToString());
            }
        }

        /// <summary>
        /// Replays a recorded mouse release from the recorded pairs, now strings. Only items[0]
        /// (index) and items[1] (text) are used, so only the first selected item is restored. Lists
        /// in any other selection mode are left untouched.
        /// </summary>
        public void MouseLeftButtonUp(params string[] items)
        {
            System.Windows.Controls.ListBox listBox = Get<System.Windows.Controls.ListBox>();
            if (listBox.SelectionMode == System.Windows.Controls.SelectionMode.Single)
            {
                if (items.Length > 0)
                {
                    // GetSelectedIndex resolves the recorded index and text against the current
                    // Items, and its result becomes the new selection.
                    int index = GetSelectedIndex(listBox.Items, items[0], items[1]);
                    listBox.SelectedIndex = index;
                    Fabrication.ServiceButton button = listBox.SelectedItem as Fabrication.ServiceButton;
                    if (null != button)
                    {
                        // Need to pipe directly into the FabPartOperation.
                        FabricationPartBrowser.FabPartOperation.OnButtonCodeMouseLeftButtonUp(button.fabServiceButton);
                    }
                }
                else
                {
                    // Handle deselect listbox item situation when user clicked on an empty item
                    listBox.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Only the Return key is journaled. The selection pairs are built first and recorded under
        /// KeyDownEnter only when at least one item is selected and journaling mode is valid. No
        /// focus check is made here.
        /// </summary>
        public void OnKeyDownEvent(object sender, KeyEventArgs e)
        {
            try
            {
                System.Windows.Controls.ListBox listBox = sender as System.Windows.Controls.ListBox;
                if (null == listBox || false == listBox.IsEnabled)
                    return;

                if (e.Key == Key.Return)
                {
                    object[] items = new object[2 * listBox.SelectedItems.Count];

                    int index = 0;

                    for (int i = 0; i < listBox.SelectedItems.Count; i++)
                    {
                        int itemIdx = listBox.Items.IndexOf(listBox.SelectedItems[i]);
                        string item = listBox.SelectedItems[i].ToString();

                        items[index++] = itemIdx;
                        items[index++] = item;
                    }

                    if (index > 0)
                    {
                        if (FabricationPartBrowser.GlobalInfo.IsValidJournalingMode())
                        {
                            Record("KeyDownEnter", items);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JournalWriter.WriteComment(ex.ToString());
            }
        }

        /// <summary>
        /// Same replay as MouseLeftButtonUp, except the selected service button goes to the part
        /// operation's Enter-key handler instead of its mouse-up handler.
        /// </summary>
        public void KeyDownEnter(params string[] items)
        {
            System.Windows.Controls.ListBox listBox = Get<System.Windows.Controls.ListBox>();
            if (listBox.SelectionMode == System.Windows.Controls.SelectionMode.Single)
            {
                if (items.Length > 0)
                {
                    int index = GetSelectedIndex(listBox.Items, items[0], items[1]);
                    // Assigning SelectedIndex updates SelectedItem, which the cast below reads.
                    listBox.SelectedIndex = index;
                    Fabrication.ServiceButton button = listBox.SelectedItem as Fabrication.ServiceButton;
                    if (null != button)
                    {
                        // Need to pipe directly into the FabPartOperation.
                        FabricationPartBrowser.FabPartOperation.OnButtonCodeEnterKeyDown(button.fabServiceButton);
                    }
                }
                else
                {
                    // Handle deselect listbox item situation when user clicked on an empty item
                    listBox.SelectedIndex = -1;
                }
            }
        }
    }
}
