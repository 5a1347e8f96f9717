/*
 * Shows the fabrication services of a Revit document in a WPF control: one combo box of services,
 * one of the selected service's groups, and a list of that group's buttons. Clicks, drags, the
 * Enter key and condition choices on a button are passed to FabPartOperation. InitPage rebuilds
 * the whole page in a fixed order: services, then groups, then buttons. Each step reads the
 * selection the previous step left in its combo box. The chosen service and group are stored back
 * into per-document settings through GlobalInfo. While m_initialized is false, the selection
 * handlers do nothing, so filling the combos from code does not trigger them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace FabricationPartBrowser
{
    /// <summary>
    /// Interaction logic for FabPartBrowserUserControl.xaml
    /// </summary>
    public partial class FabPartBrowserUserControl : UserControl
    {
        /// <summary>
        /// Set true only at the end of a successful InitPage and cleared by CleanUp or UpdatePage.
        /// Selection, mouse-up and mouse-move handlers and EnablePage do nothing while it is false.
        /// </summary>
        private bool m_initialized;
        /// <summary>
        /// Loaded services sorted by name, looked up by ServiceId. This control owns them: CleanUp
        /// disposes and empties them.
        /// </summary>
        internal ObservableCollection<FabricationService> m_fabServices = new ObservableCollection<FabricationService>();
        /// <summary>
        /// The document the page shows. It is null after CleanUp, and UpdatePage clears it once it
        /// stops being a valid object.
        /// </summary>
        private Document m_doc;
        /// <summary>
        /// Recorded on left button down in this control's coordinates. ListBoxItem_MouseMove
        /// measures in the same coordinates to tell a click from a drag.
        /// </summary>
        private Point m_dragStartPoint;

        /// <summary>
        /// User control display or not .
        /// </summary>
        public bool IsPartBrowserEnabled { get; set; }

        public FabPartBrowserUserControl()
        {
            InitializeComponent();
            m_doc = null;
            IsPartBrowserEnabled = true;
            IsMultiPointRouting = false;
            // Registers this instance as FabPartUtility.FabUserControl, which
            // RebindGroupComboProperties reads back.
            FabPartUtility.FabUserControl = this;
        }

        public void InitPage(Document doc)
        {
            // CleanUp sets m_doc to null, so a null doc leaves the page empty and uninitialized.
            // UpdatePage therefore passes the previous document explicitly.
            CleanUp();

            if (doc != null)
            {
                m_doc = doc;
            }

            if (m_doc == null) return;

            m_initialized = false;

            // Without a configuration, m_fabServices stays the collection CleanUp just emptied, so
            // both combos end up empty.
            var fabCfg = FabricationConfiguration.GetFabricationConfiguration(m_doc);
            if (null != fabCfg)
            {
                var fabServices = fabCfg.GetAllLoadedServices();
                m_fabServices = new ObservableCollection<FabricationService>(
                fabServices.OrderBy(x => x.Name));
            }
            


            // A document with no stored settings gets a new default settings object before the
            // combos read from it.
            var settings = GlobalInfo.GetDefaultSetting(doc);
            if (settings == null)
            {
                settings = new Fabrication.PartBrowserSettings();
                GlobalInfo.SetDefaultSetting(m_doc, settings);
            }
            // Selects the saved service, or the first one when it is not found. SelectedServiceId
            // then reads that choice, or -1 when there are no services.
            InitServiceComboBox(settings);

            var serviceId = SelectedServiceId; 

            // Restores the saved group by its GroupIndex. InitServiceGroupComboBox falls back to
            // the first group when that index no longer exists.
            InitServiceGroupComboBox(serviceId, settings.serviceGroup.GroupIndex);

            var serviceGrpIndex = SelectedServiceGroupIndex;
            InitServiceGroupButtonListView(serviceId, serviceGrpIndex); 

            EnableOrDisableServiceGroupComboBox();
            EnableOrDisableMultiPointRoutingButton();

            // Set last, so the combo selections made above did not run the selection-changed
            // handlers.
            m_initialized = true;
        }

        /// <summary>
        /// Selects the given service and, if the part type belongs to one of its buttons, that
        /// button's group and the button itself. For example, a part type found in group 2 at
        /// button 5 gives groupIndex 2 and buttonIndex 5, and the list scrolls to that button. Not
        /// found leaves group 0 and buttonIndex -1, so no button is selected. The method returns
        /// without changes when the combo is empty or the service is not listed.
        /// </summary>
        public void ShowService(int serviceId, ElementId partTypeId)
        {
            int size = ServiceComboBox.Items.Count;
            if (size <= 0) return;

            // Step1: Find the index number of this service.
            int serviceIndex = -1;
            for (int i = 0; i < size; ++i)
            {
                var service = ServiceComboBox.Items.GetItemAt(i) as Fabrication.Service;
                if (service != null && service.Id == serviceId)
                {
                    serviceIndex = i;
                    break;
                }
            }

            if (serviceIndex == -1) return;

            // Step2: Find the group index and the button index.
            var fabService = this.GetServiceById(serviceId);

            int groupIndex = 0;
            int buttonIndex = -1;
            if (m_doc != null)
            {
                var fabPartType = m_doc.GetElement(partTypeId) as FabricationPartType;
                if (fabPartType != null)
                {
                    // FabricationServiceButton contains "FabricationPartType" returns true.
                    for (int groupId = 0; buttonIndex < 0 && groupId < fabService.GroupCount; ++groupId)
                    {
                        for (int buttonId = 0; buttonIndex < 0 && buttonId < fabService.GetButtonCount(groupId); ++buttonId)
                        {
                            var serviceButton = fabService.GetButton(groupId, buttonId);
                            if (serviceButton != null &&
                                serviceButton.ContainsFabricationPartType(fabPartType))
                            {
                                groupIndex = groupId;
                                buttonIndex = buttonId;
                            }
                        }
                    }
                }
            }

            // Step3: then select this service in UI and show service buttons from this service.
            ServiceComboBox.SelectedIndex = serviceIndex;

            // update default service.
            var sv = ServiceComboBox.SelectedItem as Fabrication.Service;
            // Setting SelectedIndex can already run ServiceComboBox_SelectionChanged, which
            // rebuilds the groups with no preferred index. The calls below then rebuild them with
            // the located group.
            this.SetDefaultService(sv);
            InitServiceGroupComboBox(serviceId, groupIndex);

            var selectedSvGroupIndex = SelectedServiceGroupIndex;
            // Passing buttonIndex makes the list select that button and scroll it into view.
            InitServiceGroupButtonListView(serviceId, selectedSvGroupIndex, buttonIndex);

            EnableOrDisableServiceGroupComboBox();
            EnableOrDisableMultiPointRoutingButton();
        }

        public void EnablePage(bool enable)
        {
            if (m_initialized == false) return;
            IsPartBrowserEnabled = enable;

            // check for the latest isEnabled status.
            var preEnabled = ServiceComboBox.IsEnabled;
            // When the enabled state flips, the groups and buttons are rebuilt. The new
            // ServiceButton wrappers then take IsEnabled from the updated IsPartBrowserEnabled.
            if (preEnabled != enable)
            {
                var serviceId = this.SelectedServiceId;
                var serviceGroupIndex = this.SelectedServiceGroupIndex;

                this.InitServiceGroupComboBox(serviceId, serviceGroupIndex);
                this.InitServiceGroupButtonListView(serviceId, serviceGroupIndex);
            }

            // The service combo stays locked during multi-point routing, whatever the value of
            // enable.
            ServiceComboBox.IsEnabled = !IsMultiPointRouting & enable;
            ServiceGroupComboBox.IsEnabled = enable;
            MPRToggleButton.IsEnabled = enable;

            if (enable)
            {
                // When enabling, a combo with no items still stays disabled.
                ServiceComboBox.IsEnabled = !IsMultiPointRouting && ServiceComboBox.HasItems;
                ServiceGroupComboBox.IsEnabled = ServiceGroupComboBox.HasItems;

                EnableOrDisableServiceGroupComboBox();
                EnableOrDisableMultiPointRoutingButton();
            }
            ButtonListView.IsEnabled = enable;
        }

        /// <summary>
        /// Rebuilds the page when it was never initialized, when the stored document is no longer
        /// valid, or when forceUpdate is set. Otherwise it only refreshes the enabled state of the
        /// group combo and the MPR button.
        /// </summary>
        public void UpdatePage(Document doc, bool forceUpdate)
        {
            if (null != m_doc)
            {
                if (!m_doc.IsValidObject)
                {
                    m_initialized = false;
                    m_doc = null;
                }
            }
            else if (null == m_doc)
            {
                m_initialized = false;
            }

            if (m_initialized == false || forceUpdate)
            {
                if (null == doc)
                {
                    // Falls back to the stored document. If that was cleared above, InitPage
                    // returns and m_initialized stays false.
                    doc = m_doc;
                }
                this.InitPage(doc);
            }

            if (m_initialized == true)
            {
                EnableOrDisableServiceGroupComboBox();
                EnableOrDisableMultiPointRoutingButton();
            }
        }

        /// <summary>
        /// Releases the button list, then the group wrappers, then the service wrappers in the
        /// combo. The FabricationService objects those wrappers were built from are disposed last.
        /// The page is left uninitialized and without a document.
        /// </summary>
        public void CleanUp()
        {
            if (ButtonListView != null && ButtonListView.ItemsSource != null)
            {
                // ItemsSource is the selected group's Children collection, so those button
                // wrappers release their service buttons here before the groups are cleaned up.
                foreach (Fabrication.ServiceButton item in ButtonListView.ItemsSource)
                {
                    item.fabServiceButton.Dispose();
                }
                ButtonListView.ItemsSource = null;
            }
            if (ServiceGroupComboBox != null && ServiceGroupComboBox.Items != null)
            {
                foreach (Fabrication.ServiceGroup grp in ServiceGroupComboBox.Items)
                {
                    grp.CleanUp();
                }
                ServiceGroupComboBox.Items.Clear();
            }
            if (ServiceComboBox != null && ServiceComboBox.Items != null)
            {
                foreach (Fabrication.Service svc in ServiceComboBox.Items)
                {
                    svc.CleanUp();
                }
                ServiceComboBox.Items.Clear();
            }

            if (m_fabServices != null)
            {
                foreach (var svc in m_fabServices)
                {
                    svc.Dispose();
                }
                m_fabServices.Clear();
            }

            m_doc = null;
            m_initialized = false;
        }

        /// <summary>
        /// Maps the combo's Service wrapper to the loaded FabricationService with the same Id.
        /// Returns null when nothing is selected or no Id matches.
        /// </summary>
        public FabricationService GetCurrentService()
        {
            var svc = ServiceComboBox.SelectedItem as Fabrication.Service;
            if (svc != null)
            {
                return m_fabServices.FirstOrDefault(x => x.ServiceId == svc.Id);
            }

            return null;
        }

        public Fabrication.ServiceGroup GetCurrentServiceGroup()
        {
            return ServiceGroupComboBox.SelectedItem as Fabrication.ServiceGroup;
        }

        /// <summary>
        /// Stores the picked service as the default and rebuilds its groups with index -1, which
        /// skips matching and selects the first group. The button list is rebuilt by
        /// ServiceGroupComboBox_SelectionChanged as the group selection changes.
        /// </summary>
        private void ServiceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_initialized)
                return;

            var cb = sender as ComboBox;
            if (cb == null) return;

            var sv = cb.SelectedItem as Fabrication.Service;
            if (sv == null) return;

            var newSv = new Fabrication.Service(sv.Id, sv.Name, sv.Checked);
            SetDefaultService(newSv);

            var selectedServiceId = sv.Id;
            InitServiceGroupComboBox(selectedServiceId, -1);

            EnableOrDisableServiceGroupComboBox();

            EnableOrDisableMultiPointRoutingButton();
        }

        private void MultiPointRoute_Click(object sender, RoutedEventArgs e)
        {
            var sg = GetCurrentServiceGroup();
            if (sg == null) return;

            // Starts routing with the selected group when not yet routing. When routing is already
            // active, it restarts the route instead. Without a selected group, nothing happens.
            if (!IsMultiPointRouting)
            {
                FabPartOperation.OnButtonMultiPointRoute(sg); // Start MPR command.
                return;
            }

            // Restart MPR command.
            FabPartOperation.RestartMultiPointRoute();
        }

        private void ServiceGroupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_initialized)
                return;

            int serviceId = this.SelectedServiceId;
            var combobox = sender as ComboBox;

            // A service id of -1 means no service is selected, so that case and non-positive ids
            // skip the rebuild.
            if (serviceId > 0 && combobox != null)
            {
                int index = combobox.SelectedIndex;
                if (index >= 0)
                {
                    var myService = m_fabServices.FirstOrDefault(x => x.ServiceId == serviceId);

                    // create new ServiceGroup type and update settings.
                    var newServiceGroup = new Fabrication.ServiceGroup(myService, index);
                    // The combo position is used as the group index, which matches because groups
                    // are added in order from 0.
                    SetDefaultServiceGroup(newServiceGroup);
                    InitServiceGroupButtonListView(serviceId, index);
                }
                else
                {
                    // An index of -1, seen after the combo is cleared, leaves an empty button
                    // list.
                    InitServiceGroupButtonListView(serviceId, -1);
                }
            }

            EnableOrDisableMultiPointRoutingButton();
        }

        private void ButtonListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_initialized)
                return;

            var listbox = sender as ListBox;
            if (listbox == null) return;
        }

        private void ListBoxItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!m_initialized) return;
            var mousePosition = e.GetPosition(sender as UIElement);
            // A null hit test means the release point is outside the item, so a drag that ends
            // off the item does not place a part.
            var hitTestResult = VisualTreeHelper.HitTest(sender as UIElement, mousePosition);
            if (hitTestResult == null)
                return;

            var lbi = sender as ListBoxItem;
            if (lbi != null)
            {
                var svcBtn = lbi.Content as Fabrication.ServiceButton;
                if (svcBtn != null)
                {
                    FabPartOperation.OnButtonCodeMouseLeftButtonUp(svcBtn.fabServiceButton);
                }
            }
        }

        /// <summary>
        /// Only records the press point; deciding between click and drag happens on move and
        /// release.
        /// </summary>
        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_dragStartPoint = e.GetPosition(this);
        }

        private void ListBoxItem_MouseMove(object sender, MouseEventArgs e)
        {
            // Both axes must stay under their system minimum for the move to count as a click. A
            // move of 1 horizontally plus more than the vertical minimum counts as a drag.
            if (!m_initialized || e.LeftButton != MouseButtonState.Pressed) return;
            // A move shorter than the system's drag distance is still a click.
            Vector moved = e.GetPosition(this) - m_dragStartPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            var lbi = sender as ListBoxItem;
            if (lbi == null) return;
            var svcBtn = lbi.Content as Fabrication.ServiceButton;
            if (svcBtn != null)
            {
                FabPartOperation.OnDropFabPartToCanvas(svcBtn.fabServiceButton);
            }
        }

        private void ButtonListView_KeyDown(object sender, KeyEventArgs e)
        {
            var listbox = sender as ListBox;
            // Only Return acts, and it acts on the list's selected button, not on the item under
            // the mouse.
            if (e.Key == Key.Return && listbox != null)
            {
                var svcBtn = listbox.SelectedItem as Fabrication.ServiceButton;
                if (svcBtn != null)
                {
                    FabPartOperation.OnButtonCodeEnterKeyDown(svcBtn.fabServiceButton);
                }
            }
        }

        /// <summary>
        /// Returns false early when the event's source element has a null DataContext, and sb is
        /// then left unchanged. Otherwise sb becomes the list's selected ServiceButton, or null,
        /// and the result says whether one was found.
        /// </summary>
        private bool IsServiceButtonSelected(object sender, RoutedEventArgs e, ref Fabrication.ServiceButton sb)
        {
            var fe = e.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                var svcBtnInfo = fe.DataContext;
                if (svcBtnInfo == null) return false;
            }

            sb = null;
            var lv = sender as ListBox;
            if (lv != null)
            {
                sb = lv.SelectedItem as Fabrication.ServiceButton;
            }

            return (sb != null);
        }

        private int InitServiceComboBox(Fabrication.PartBrowserSettings settings)
        {
            ServiceComboBox.Items.Clear();
            foreach (var svc in m_fabServices)
            {
                // Every service wrapper is created with Checked set to true.
                ServiceComboBox.Items.Add(new Fabrication.Service(svc.ServiceId, svc.Name, true));
            }

            int selectedServiceIndex = -1;
            // Select last service index.
            if (settings != null)
            {
                for (int i = 0, size = ServiceComboBox.Items.Count; i < size; ++i)
                {
                    var service = ServiceComboBox.Items.GetItemAt(i) as Fabrication.Service;
                    // The saved service is matched by Id, not by position, so re-sorting or adding
                    // services still restores it.
                    if (service != null && service.Id == settings.service.Id)
                    {
                        selectedServiceIndex = i;
                        break;
                    }
                }
            }

            int selectedServiceId = -1;
            if (m_fabServices.Count > 0)
            {
                if (selectedServiceIndex == -1)
                {
                    selectedServiceIndex = 0;
                }
                // This selection runs ServiceComboBox_SelectionChanged only when the page is
                // already initialized. During InitPage that handler returns at once.
                ServiceComboBox.SelectedIndex = selectedServiceIndex;
                var srv = ServiceComboBox.SelectedItem as Fabrication.Service;
                selectedServiceId = srv.Id;

                SetDefaultService(srv);
            }

            // Returns the selected service Id, or -1 when no services are loaded.
            return selectedServiceId;
        }

        /// <summary>
        /// Rebuilds the group combo for a service. The combo is disabled during the rebuild and its
        /// previous IsEnabled is restored at the end. Only group 0 gets its buttons up front;
        /// GetServiceButtons fills other groups on first display. The preferred group is matched by
        /// GroupIndex. A value of -1 or an index not present selects the first group, so a saved
        /// group 3 on a service with 2 groups selects group 0. Returns the selected position, or -1
        /// for an unknown service, in which case the combo stays empty.
        /// </summary>
        private int InitServiceGroupComboBox(int serviceId, int defaultServiceGroupIndex = 0)
        {
            int selectedServiceGroupIndex = -1;

            var preEnabled = ServiceGroupComboBox.IsEnabled;
            ServiceGroupComboBox.IsEnabled = false;
            foreach (Fabrication.ServiceGroup grp in ServiceGroupComboBox.Items)
            {
                grp.CleanUp();
            }
            ServiceGroupComboBox.Items.Clear();

            var fabService = GetServiceById(serviceId);
            if (fabService != null)
            {
                int groupCnt = fabService.GroupCount;
                for (int groupIdx = 0; groupIdx < groupCnt; ++groupIdx)
                {
                    var sg = new Fabrication.ServiceGroup(fabService, groupIdx);

                    // Refactoring: In order to make GetServiceButtons function faster, we can get all buttons
                    // first, then read properties like Name/Icon/ToolTip of button when this property is 
                    // needed for displaying.
                    if (groupIdx == 0)
                    {
                        // Eager loading for the first group only. These wrappers take IsEnabled
                        // from IsPartBrowserEnabled, which EnablePage depends on.
                        var buttonCnt = fabService.GetButtonCount(groupIdx);
                        for (var i = 0; i < buttonCnt; i++)
                        {
                            var btnDef = fabService.GetButton(groupIdx, i);
                            var svcBtn = new Fabrication.ServiceButton(btnDef)
                            {
                                IsEnabled = IsPartBrowserEnabled
                            };
                            sg.AddButton(svcBtn);
                        }
                    }
                    ServiceGroupComboBox.Items.Add(sg);

                }

                if (defaultServiceGroupIndex >= 0)
                {
                    for (int i = 0; i < ServiceGroupComboBox.Items.Count; ++i)
                    {
                        var sg = ServiceGroupComboBox.Items.GetItemAt(i) as Fabrication.ServiceGroup;
                        if (sg != null && sg.GroupIndex == defaultServiceGroupIndex)
                        {
                            selectedServiceGroupIndex = i;
                            break;
                        }
                    }
                }

                if (ServiceGroupComboBox.Items.Count > 0)
                {
                    if (selectedServiceGroupIndex == -1)
                    {
                        selectedServiceGroupIndex = 0;
                    }
                    // Once initialized, this selection runs ServiceGroupComboBox_SelectionChanged,
                    // which rebuilds the button list.
                    ServiceGroupComboBox.SelectedIndex = selectedServiceGroupIndex;
                    var sg = ServiceGroupComboBox.SelectedItem as Fabrication.ServiceGroup;
                    SetDefaultServiceGroup(sg);
                }
                else
                {
                    ServiceGroupComboBox.SelectedIndex = -1;
                }
            }

            ServiceGroupComboBox.IsEnabled = preEnabled;

            return selectedServiceGroupIndex;
        }

        /// <summary>
        /// The list shows the selected group's own Children collection, so buttons added to it
        /// later appear without rebinding. The current service and group are passed to
        /// UIFabricationUtils except during multi-point routing or swap-out mode.
        /// </summary>
        private void InitServiceGroupButtonListView(int serviceId, int serviceGroupIndex, int buttonIndex = -1)
        {
            // serviceGroupIndex is only used to fill an empty group. The buttons shown always
            // belong to the group selected in the combo.
            var buttons = GetServiceButtons(serviceId, serviceGroupIndex);
            ButtonListView.ItemsSource = buttons;

            if (!IsMultiPointRouting && (!FabPartUtility.IsSwapOutMode))
            {
                UIFabricationUtils.SetCurrentServiceInfo(m_doc, serviceId, serviceGroupIndex);
            }

            // Position listview to the given button
            if (buttonIndex >= 0)
            {
                ButtonListView.SelectedIndex = buttonIndex;
                // Layout is updated first so the list has item containers for the new ItemsSource
                // before scrolling to one.
                ButtonListView.UpdateLayout();
                ButtonListView.ScrollIntoView(ButtonListView.SelectedItem);
            }
        }

        /// <summary>
        /// Linear search that returns the first service with the Id, or null.
        /// </summary>
        private FabricationService GetServiceById(int id)
        {
            for (int i = 0; i < m_fabServices.Count; ++i)
            {
                if (m_fabServices[i].ServiceId == id)
                {
                    return m_fabServices[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the selected group's Children when it already has buttons. Otherwise it creates
        /// one wrapper per button of groupIndex, adds them to the group and returns that same
        /// collection. A second visit to a group reuses the wrappers made on the first. A group
        /// with no buttons is queried again on every call. An unknown service or no selected group
        /// gives a new empty collection.
        /// </summary>
        private ObservableCollection<Fabrication.ServiceButton> GetServiceButtons(int serviceId, int groupIndex)
        {
            var fabService = GetServiceById(serviceId);
            if (fabService != null)
            {
                var sg = ServiceGroupComboBox.SelectedItem as Fabrication.ServiceGroup;
                if (sg != null)
                {
                    if (sg.Children.Count > 0)
                    {
                        return sg.Children;
                    }

                    // Refactoring: In order to make GetServiceButtons function faster, we can get all buttons
                    // first, then read properties like Name/Icon/ToolTip of button when this property is 
                    // needed for displaying.
                    var btnCnt = fabService.GetButtonCount(groupIndex);
                    for (var i = 0; i < btnCnt; i++)
                    {
                        var btnDef = fabService.GetButton(groupIndex, i);
                        var svcBtn = new Fabrication.ServiceButton(btnDef);
                        svcBtn.IsEnabled = IsPartBrowserEnabled;
                        sg.AddButton(svcBtn);
                    }
                    return sg.Children;
                }
            }

            return new ObservableCollection<Fabrication.ServiceButton>();
        }

        private int SelectedServiceId
        {
            get
            {
                var svcObj = ServiceComboBox.SelectedItem as Fabrication.Service;
                if (svcObj != null)
                {
                    return svcObj.Id;
                }
                return -1;
            }
        }

        private int GetSelectedServiceGroupIndex()
        {
            return ServiceGroupComboBox.SelectedIndex;
        }

        /// <summary>
        /// The position in the combo equals the group's GroupIndex, because groups are added in
        /// order starting at 0. The checkbox handlers rely on this when they compare it with a
        /// group index.
        /// </summary>
        private int SelectedServiceGroupIndex
        {
            get { return ServiceGroupComboBox.SelectedIndex; }
        }

        /// <summary>
        /// Return whether the ui is in multi point routing mode or not.
        /// </summary>
        public bool IsMultiPointRouting { get; set; }

        /// <summary>
        /// Locks the service combo while routing and syncs the toggle. The property is set before
        /// the refresh because EnableOrDisableMultiPointRoutingButton sets IsChecked from it.
        /// </summary>
        public void SetIsMultiPointRouting(bool isRouting)
        {
            ServiceComboBox.IsEnabled = !isRouting;
            MPRToggleButton.IsChecked = isRouting;
            IsMultiPointRouting = isRouting;

            EnableOrDisableMultiPointRoutingButton();
        }

        /// <summary>
        /// Writes to the per-document settings and creates them on first use.
        /// </summary>
        private void SetDefaultService(Fabrication.Service sv)
        {
            var settings = GlobalInfo.GetDefaultSetting(m_doc);
            if (settings == null)
            {
                settings = new Fabrication.PartBrowserSettings();
                settings.service = sv;
                GlobalInfo.SetDefaultSetting(m_doc, settings);
            }
            else
            {
                settings.service = sv;
            }
        }

        private void SetDefaultServiceGroup(Fabrication.ServiceGroup st)
        {
            var settings = GlobalInfo.GetDefaultSetting(m_doc);
            if (settings == null)
            {
                settings = new Fabrication.PartBrowserSettings();
                settings.serviceGroup = st;
                GlobalInfo.SetDefaultSetting(m_doc, settings);
            }
            else
            {
                settings.serviceGroup = st;
            }

            // IsCheckboxEnabled is static, so this switches the checkboxes of every ServiceButton
            // at once: off when the group is excluded in its service.
            if(null != st.m_service)
            {
                bool isExcluded = st.m_service.IsGroupExcluded(st.GroupIndex);
                Fabrication.ServiceButton.IsCheckboxEnabled = !isExcluded;
            }
        }

        private void ListBoxItem_Loaded(object sender, RoutedEventArgs e)
        {
            var item = sender as ListBoxItem;
            if (item == null) return;
            var svcBtn = item.Content as Fabrication.ServiceButton;
            if (svcBtn == null) return;

            // Only buttons with more than one condition get a condition combo, and it is filled
            // once. A container loaded again finds items already present and skips both the rename
            // and the refill.
            if (svcBtn.fabServiceButton.ConditionCount > 1)
            {
                var combobox = FindFirstElementInVisualTree<ComboBox>(item);
                if (combobox == null) return;
                if (0 < combobox.Items.Count) return;

                // Change combobox name to below form for the purpose of server-side recording in ADO.
                // comboBox_PartConditionX_ServiceId_GroupIndex_ButtonIndex
                var tag = combobox.Name;
                // For example, service 12, group 0 and button 3 add "_12_0_3" to the combo's name.
                tag = tag + "_" + svcBtn.fabServiceButton.ServiceId;
                tag = tag + "_" + svcBtn.fabServiceButton.GroupIndex;
                tag = tag + "_" + svcBtn.fabServiceButton.ButtonIndex;
                combobox.Name = tag;

                for (int i = 0; i < svcBtn.fabServiceButton.ConditionCount; ++i)
                {
                    combobox.Items.Add(new Fabrication.ServiceButtonCondition(svcBtn, i));
                }
                combobox.Visibility = Visibility.Visible;
            }
        }

        private void ListBoxItem_OnMouseEnterHandler(object sender, MouseEventArgs e)
        {
            var item = sender as ListBoxItem;
            if (item == null) return;

            var svcBtn = item.Content as Fabrication.ServiceButton;
        }

        private void ListBoxItem_OnMouseLeaveHandler(object sender, MouseEventArgs e)
        {
            // Leaving an item notifies FabPartOperation only when not in multi-point routing.
            if (!IsMultiPointRouting)
            {
                FabPartOperation.OnRouteAndFillMouseLeave();
            }

            var item = sender as ListBoxItem;
            if (item == null) return;

            var svcBtn = item.Content as Fabrication.ServiceButton;
        }

        private void ButtonConditionComboBox_GetFocus(object sender, RoutedEventArgs e)
        {
            var combobox = sender as ComboBox;
            if (null == combobox) return;
            // A combo with one item or none has nothing to choose, so focus changes nothing.
            if (combobox.Items.Count <= 1) return;

            var prepareSvcBtnCondtion = combobox.Items[0] as Fabrication.ServiceButtonCondition;
            if (!prepareSvcBtnCondtion.serviceButton.fabServiceButton.IsValidObject) return;

            // When the condition combo gets focus, the button that owns it becomes the list's
            // selection, matched by ButtonIndex. ButtonConditionComboBox_SelectionChanged only
            // reports a change for the selected button.
            var selectedSvcBtn = ButtonListView.SelectedItem as Fabrication.ServiceButton;
            if (null != selectedSvcBtn)
            {
                if (selectedSvcBtn.fabServiceButton.ButtonIndex == prepareSvcBtnCondtion.serviceButton.fabServiceButton.ButtonIndex)
                    return;
            }

            for (int i = 0; i < ButtonListView.Items.Count; ++i)
            {
                var svcBtn = ButtonListView.Items[i] as Fabrication.ServiceButton;
                if (null != svcBtn)
                {
                    if (svcBtn.fabServiceButton.ButtonIndex == prepareSvcBtnCondtion.serviceButton.fabServiceButton.ButtonIndex)
                    {
                        ButtonListView.SelectedItem = svcBtn;
                        return;
                    }
                }
            }
        }

        private void ButtonConditionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combobox = sender as ComboBox;
            if (null == combobox) return;

            var newConditionIndex = combobox.SelectedIndex;
            var sbc = combobox.SelectedItem as Fabrication.ServiceButtonCondition;
            if (sbc != null)
            {
                // Set new condition index for service button.
                sbc.serviceButton.fabServiceButton.ConditionIndex = newConditionIndex;

                var currentSvcBtn = ButtonListView.SelectedItem as Fabrication.ServiceButton;
                if (currentSvcBtn != null
                    && currentSvcBtn.fabServiceButton.ButtonIndex == sbc.serviceButton.fabServiceButton.ButtonIndex)
                {
                    FabPartOperation.OnButtonCodeConditionChanged(sbc.serviceButton.fabServiceButton);
                    // Clearing the selection runs this handler again with no selected item, which
                    // then does nothing.
                    combobox.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it. Returns the first
        /// match in child order, or null.
        /// </summary>
        private T FindFirstElementInVisualTree<T>(DependencyObject parentElement) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parentElement);
            if (count == 0)
                return null;

            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parentElement, i);

                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    var result = FindFirstElementInVisualTree<T>(child);

                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        /// <summary>
        ///  If there's no item or only one empty string item(Foundation Part), disable service group combox box.
        /// </summary>
        private void EnableOrDisableServiceGroupComboBox()
        {
            // Turns editing off when there are no groups. When there is exactly one group with an
            // empty name, the combo is disabled. With no items it also ends disabled, through the
            // HasItems check below. Two or more groups leave it enabled.
            if (!ServiceGroupComboBox.HasItems)
            {
                ServiceGroupComboBox.IsEditable = false;
            }
           
            bool isEnable = true;
            if (ServiceGroupComboBox.Items.Count == 1)
            {
                var pSg = ServiceGroupComboBox.Items.GetItemAt(0) as Fabrication.ServiceGroup;
                if (null != pSg)
                {
                    if (pSg.Name.Length == 0)
                    {
                        isEnable = false;
                    }
                }
            }

            ServiceGroupComboBox.IsEnabled = isEnable;

            if (isEnable)
            {
                ServiceGroupComboBox.IsEnabled = ServiceGroupComboBox.HasItems;
            }
        }

        /// <summary>
        ///  If the current service has straight type part, set button MPR enable, otherwise disable
        /// </summary>
        internal void EnableOrDisableMultiPointRoutingButton()
        {
            // Set multi-part routing button.
            bool isEnabled = false;
            // Only the buttons currently in the list, which belong to the selected group, are
            // checked. One straight button that is not excluded is enough, and the result is also
            // passed to UIFabricationUtils.
            if (ButtonListView.ItemsSource is ObservableCollection<Fabrication.ServiceButton> serviceButtonSource)
            {
                foreach (var sb in serviceButtonSource)
                {
                    if (sb.fabServiceButton != null &&
                        sb.fabServiceButton.IsStraight &&
                        !sb.fabServiceButton.IsExcluded())
                    {
                        isEnabled = true;
                        break;
                    }
                }
            }
            MPRToggleButton.IsEnabled = isEnabled;
            // The toggle's checked state always follows IsMultiPointRouting, whatever isEnabled
            // is.
            MPRToggleButton.IsChecked = IsMultiPointRouting;
            UIFabricationUtils.SetCanMPR(m_doc, isEnabled);
        }

        private void GroupCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb == null || cb.Tag == null) return;

            int groupIndex;
            // The Tag must parse as an integer group index; a missing or non-numeric Tag is
            // ignored.
            bool parseSuccess = Int32.TryParse(cb.Tag.ToString(), out groupIndex);
            if (!parseSuccess) return;

            // Only a checkbox for the group currently shown rebinds the list and switches the
            // shared button checkbox flag off; unchecking switches it back on.
            if (SelectedServiceGroupIndex == groupIndex)
            {
                this.RebindButtonListProperties();
                Fabrication.ServiceButton.IsCheckboxEnabled = false;
            }
        }

        private void GroupCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb == null || cb.Tag == null) return;

            int groupIndex;
            bool parseSuccess = Int32.TryParse(cb.Tag.ToString(), out groupIndex);
            if (!parseSuccess) return;

            if (SelectedServiceGroupIndex == groupIndex)
            {
                this.RebindButtonListProperties();
                Fabrication.ServiceButton.IsCheckboxEnabled = true;
            }
        }

        /// <summary>
        /// Setting ItemsSource to null and back to the same collection makes WPF build the item
        /// containers again, so their bindings are evaluated afresh.
        /// </summary>
        internal void RebindButtonListProperties()
        {
            if (ButtonListView == null || ButtonListView.ItemsSource == null)
            {
                return;
            }

            var  tmpObj = ButtonListView.ItemsSource;
            ButtonListView.ItemsSource = null;
            ButtonListView.ItemsSource = tmpObj;
        }

        internal void RebindGroupComboProperties()
        {
            // Goes through the instance registered in the constructor to read the current service.
            var svc = FabPartUtility.FabUserControl.GetCurrentService();
            if (svc == null)
            {
                return;
            }

            if (null == ServiceGroupComboBox || null == ServiceGroupComboBox.Items)
            {
                return;
            }

            int pSelIndex = ServiceGroupComboBox.SelectedIndex;
            var groupItems = ServiceGroupComboBox.Items;
            foreach (Fabrication.ServiceGroup item in groupItems)
            {
                // Copies each group's exclusion state from the service. The selected group,
                // matched by combo position, also sets the shared button checkbox flag.
                bool val = svc.IsGroupExcluded(item.GroupIndex);
                item.IsGroupExcluded = val;
                if (item.GroupIndex == pSelIndex)
                {
                    Fabrication.ServiceButton.IsCheckboxEnabled = !val;
                }
            }
        }

        private void ExclusionCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            CheckBox pCheckBox = sender as CheckBox;
        }

        private void JournalCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A change in exclusion can change which straight buttons count, so the MPR button is
            // checked again.
            this.EnableOrDisableMultiPointRoutingButton();
        }

        private void ServiceGroupCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.EnableOrDisableMultiPointRoutingButton();
        }
    }
}
