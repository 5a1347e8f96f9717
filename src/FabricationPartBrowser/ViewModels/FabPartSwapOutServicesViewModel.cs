/*
 * Runs the service swap-out panel of a fabrication part browser. InitControls must be called
 * first: it stores the document, disposes earlier state, reads the profile types and initial sizes
 * of the parts being changed, loads the services sorted by name, then fills the current-service
 * label and the service list. Only services whose first straight button matches the parts'
 * connector domain are offered. Choosing a service rebuilds its group list and per-group straight
 * info and picks a default group. Selection changes go to FabPartOperation, size mappings go to
 * the sizes view model in ViewModelStore, and the inline-fittings warning decides whether the
 * change-service operation may finish.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.WPFFramework;
using Fabrication;
using FabricationPartBrowser.Modules;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FabricationPartBrowser.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged itself through NotifyPropertyChanged; most setters skip equal values,
    /// so re-assigning the same object neither notifies nor reruns side effects.
    /// </summary>
    public class FabPartSwapOutServicesViewModel : ViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Values written to SelectedTabIndex: the services tab is 0 and the inline fittings tab is
        /// 1.
        /// </summary>
        private const int TAB_INDEX_SERVICES = 0;
        private const int TAB_INDEX_INLINE_FITTINGS = 1;

        /// <summary>
        /// Set only by InitControls with a non-null document; it is used to resolve element ids,
        /// and while it is null the warning setter does nothing.
        /// </summary>
        private Document m_doc;
        /// <summary>
        /// Loaded services, sorted by name and looked up by ServiceId; it stays null until a
        /// fabrication configuration has been read, and CleanUp disposes its entries.
        /// </summary>
        private List<FabricationService> m_services;
        /// <summary>
        /// Profile types of the parts being changed; InitServiceGroupComboBox compares each group's
        /// first straight profile against this set.
        /// </summary>
        private ISet<ConnectorProfileType> m_profileTypes;
        /// <summary>
        /// Sizes of the parts being changed, tested by HasCondition against button conditions;
        /// CleanUp disposes these entries.
        /// </summary>
        private ISet<FabricationPartSizeMap> m_initialSizes;

        private Service m_selectedService;
        private ServiceGroup m_selectedGroup;
        private ObservableCollection<PartTypeSwap> m_partTypeMappings;

        /// <summary>
        /// One entry per group of the selected service that has a usable straight button; rebuilt
        /// on every service change and read by UpdateServiceSwapOutSizeMappings.
        /// </summary>
        private readonly List<ServiceGroupStraightInfo> m_serviceGroupStraightInfo = new List<ServiceGroupStraightInfo>();
        private ObservableCollection<ServiceGroup> m_fabGroups;
        private int m_selectedTabIndex;
        private string m_currentServiceText = string.Empty;
        private Visibility m_inlineFittingsWarningVisibility = Visibility.Collapsed;
        /// <summary>
        /// Group holding a straight button that contains one of the current part types, or -1 when
        /// none does.
        /// </summary>
        private int m_initialGroupIndex;
        private int m_selectedGroupIndex;
        /// <summary>
        /// True only while InitServiceComboBox selects the initial service, so
        /// InitServiceGroupComboBox skips its own default group choice and the initial group is
        /// applied instead.
        /// </summary>
        private bool m_suppressGroupSelection;
        /// <summary>
        /// Stays -1 until InitServiceComboBox receives at least one current service id.
        /// </summary>
        private int m_initialServiceId = -1;

        #region Public Properties

        /// <summary>
        /// Filled and cleared in place rather than replaced, so bindings keep the same collection
        /// instance.
        /// </summary>
        public ObservableCollection<Service> FabServices { get; private set; } = new ObservableCollection<Service>();

        /// <summary>
        /// Replaced with a new collection each time a service is selected.
        /// </summary>
        public ObservableCollection<ServiceGroup> FabServiceGroups
        {
            get
            {
                return m_fabGroups;
            }
            set
            {
                if (value == m_fabGroups)
                {
                    return;
                }
                m_fabGroups = value;
                NotifyPropertyChanged("FabServiceGroups");
            }
        }

        /// <summary>
        /// Replaced only by UpdateServiceSwapOutPartTypeMappings; the private setter notifies
        /// bindings of the new collection.
        /// </summary>
        public ObservableCollection<PartTypeSwap> PartTypeMappings
        {
            get
            {
                return m_partTypeMappings;
            }
            private set
            {
                if (value == m_partTypeMappings)
                {
                    return;
                }
                m_partTypeMappings = value;
                NotifyPropertyChanged("PartTypeMappings");
            }
        }

        public Service SelectedService
        {
            get
            {
                return m_selectedService;
            }
            // A null value only clears the selection; a new service is first reported to
            // FabPartOperation, then its groups are rebuilt, which may in turn set SelectedGroup.
            set
            {
                if (value == m_selectedService)
                {
                    return;
                }
                m_selectedService = value;
                NotifyPropertyChanged("SelectedService");
                if (value == null)
                {
                    return;
                }
                FabPartOperation.OnServiceSwapOutServiceChange(m_selectedService.Id);
                InitServiceGroupComboBox(m_selectedService.Id);
            }
        }

        public ServiceGroup SelectedGroup
        {
            get
            {
                return m_selectedGroup;
            }
            // A null value only clears the selection; otherwise the group's GroupIndex, not its
            // list position, is passed to FabPartOperation.
            set
            {
                if (value == m_selectedGroup)
                {
                    return;
                }
                m_selectedGroup = value;
                NotifyPropertyChanged("SelectedGroup");
                if (value == null)
                {
                    return;
                }
                FabPartOperation.OnServiceSwapOutServiceGroupChange(m_selectedGroup.GroupIndex);
            }
        }

        public int SelectedTabIndex
        {
            get
            {
                return m_selectedTabIndex;
            }
            set
            {
                if (value == m_selectedTabIndex)
                {
                    return;
                }
                m_selectedTabIndex = value;
                NotifyPropertyChanged("SelectedTabIndex");
            }
        }

        public int SelectedGroupIndex
        {
            get
            {
                return m_selectedGroupIndex;
            }
            // Used as a fallback when no ServiceGroup with the wanted group index exists; it only
            // notifies and does not change SelectedGroup.
            set
            {
                if (value == m_selectedGroupIndex)
                {
                    return;
                }
                m_selectedGroupIndex = value;
                NotifyPropertyChanged("SelectedGroupIndex");
            }
        }

        public string CurrentServiceText
        {
            get
            {
                return m_currentServiceText;
            }
            set
            {
                if (value == m_currentServiceText)
                {
                    return;
                }
                m_currentServiceText = value;
                NotifyPropertyChanged("CurrentServiceText");
            }
        }

        public Visibility InlineFittingsWarningVisibility
        {
            get
            {
                return m_inlineFittingsWarningVisibility;
            }
            // The can-finish flag is pushed before the equality check, so setting the current
            // value still refreshes it; Visible gives false and Collapsed gives true. With no
            // document nothing happens, not even a notification.
            set
            {
                if (m_doc == null)
                {
                    return;
                }
                var canFinishChangeService = value == Visibility.Collapsed;
                UIFabricationUtils.SetCanFinishChangeService(m_doc, canFinishChangeService);
                if (value == m_inlineFittingsWarningVisibility)
                {
                    return;
                }
                m_inlineFittingsWarningVisibility = value;
                NotifyPropertyChanged("InlineFittingsWarningVisibility");
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// Each command passes its parameter, normally the sending control, to its handler.
        /// </summary>
        public FabPartSwapOutServicesViewModel()
        {
            OnSwapOutComboSelectionChangedCommand = new DelegateCommand(param => OnSwapOutComboSelectionChanged(param));
            OnUserControlMouseLeaveCommand = new DelegateCommand(param => OnUserControlMouseLeave(param));
            OnInlineFittingsListViewItemMouseEnterCommand = new DelegateCommand(param => OnInlineFittingsListViewItemMouseEnter(param));
        }

        #endregion ctor

        #region Commands and Actions

        public ICommand OnSwapOutComboSelectionChangedCommand { get; set; }
        public ICommand OnSwapOutComboDropDownClosedCommand { get; set; }
        public ICommand OnSwapOutComboDropDownOpenedCommand { get; set; }
        public ICommand OnUserControlMouseLeaveCommand { get; set; }
        public ICommand OnInlineFittingsListViewItemMouseEnterCommand { get; set; }

        /// <summary>
        /// Ignored unless the sender is a ComboBox that has items.
        /// </summary>
        private void OnSwapOutComboSelectionChanged(object sender)
        {
            if (!(sender is ComboBox))
                return;
            var comboBox = ((ComboBox)sender);
            if (!comboBox.HasItems)
                return;

            // The warning is refreshed before the map is sent, so the finish flag matches the new
            // choice.
            SetInlineFittingsWarningVisibility();
            // Each source part type maps to its chosen swap-out type, or to itself when nothing is
            // chosen; the full map is rebuilt and sent on every change. Source ids must be
            // distinct, because Dictionary.Add throws on a repeated key.
            var elemIdToElemIdMap = new Dictionary<ElementId, ElementId>();
            PartTypeMappings.ToList()
                .ForEach(
                    x =>
                    {
                        if (x.SelectedSwapOut == null)
                        {
                            elemIdToElemIdMap.Add(x.fabPartType.Id, x.fabPartType.Id);
                        }
                        else
                        {
                            elemIdToElemIdMap.Add(x.fabPartType.Id, x.SelectedSwapOut.fabPartType.Id);
                        }
                    });
            FabPartOperation.OnServiceSwapOutPartTypeMappingsChange(elemIdToElemIdMap);
        }

        /// <summary>
        /// Leaving the control is passed on to the sizes view model.
        /// </summary>
        private void OnUserControlMouseLeave(object sender)
        {
            ViewModelStore.Instance.FabPartSwapOutSizesForChangeServiceViewModel.OnMouseLeave();
        }

        /// <summary>
        /// Hovering an inline-fitting row reports its part type; other senders or row contents are
        /// ignored.
        /// </summary>
        private void OnInlineFittingsListViewItemMouseEnter(object sender)
        {
            var listViewItem = sender as ListViewItem;
            if (listViewItem == null)
            {
                return;
            }
            var typeSwap = listViewItem.Content as PartTypeSwap;
            if (typeSwap == null)
            {
                return;
            }
            FabPartOperation.OnServiceSwapOutPartTypeMouseOver(typeSwap.TypeId);
        }
        #endregion Commands and Actions

        #region Assistive methods

        /// <summary>
        /// A null document returns at once and leaves the earlier state untouched.
        /// </summary>
        public void InitControls(Document doc, FabricationPartBrowserChangedEventArgs args)
        {
            if (doc == null)
            {
                return;
            }

            m_doc = doc;
            // The sizes view model is initialised before this view model's CleanUp, which also
            // calls that model's CleanUp through CleanUpSizeMappings.
            ViewModelStore.Instance.FabPartSwapOutSizesForChangeServiceViewModel.InitControls(doc, args);
            CleanUp();
            m_profileTypes = args.GetServiceSwapOutProfiles();
            m_initialSizes = args.GetServiceSwapOutInitialSizes();
            // The configuration is disposed when the block ends; if it is null, m_services keeps
            // whatever CleanUp left.
            using (var config = FabricationConfiguration.GetFabricationConfiguration(m_doc))
            {
                if (config != null)
                {
                    var services = config.GetAllLoadedServices();
                    m_services = new List<FabricationService>(services.OrderBy(x => x.Name));
                }
                InitCurrentServiceLabel(args);
                InitServiceComboBox(args);
                SelectedTabIndex = TAB_INDEX_SERVICES;
            }
        }

        /// <summary>
        /// The label is set only when exactly one service is current and it is among the loaded
        /// services; with two ids, or an unknown id, the text is left unchanged.
        /// </summary>
        public void InitCurrentServiceLabel(FabricationPartBrowserChangedEventArgs args)
        {
            var currentServices = args.GetServiceSwapOutServiceIds();
            if (currentServices.Count == 1)
            {
                var service = m_services.FirstOrDefault(x => x.ServiceId == currentServices.First());
                if (service != null)
                {
                    CurrentServiceText = service.Name;
                }
            }
        }

        /// <summary>
        /// Does nothing without a selected service; with no selected group it uses group index 0.
        /// </summary>
        public void UpdateServiceSwapOutSizeMappings(FabricationPartBrowserChangedEventArgs args)
        {
            if (SelectedService == null)
            {
                return;
            }

            var groupIndex = 0;
            if (SelectedGroup != null)
            {
                groupIndex = SelectedGroup.GroupIndex;
            }
            // A group without a usable straight button has no info entry, so the sizes view model
            // is not updated for it.
            var groupInfo = m_serviceGroupStraightInfo.FirstOrDefault(x => x.ServiceId == SelectedService.Id && x.GroupIndex == groupIndex);
            if (groupInfo == null)
            {
                return;
            }
            ViewModelStore.Instance.FabPartSwapOutSizesForChangeServiceViewModel.UpdateMappings(args, groupInfo);
        }

        /// <summary>
        /// Old mappings are disposed first; then each source type and its candidate targets are
        /// resolved in the document, and unresolved ids are dropped.
        /// </summary>
        public void UpdateServiceSwapOutPartTypeMappings(FabricationPartBrowserChangedEventArgs args)
        {
            CleanUpPartTypeMappings();
            var partTypeMappingsList = args.GetServiceSwapOutPartTypeMappings().ToList();
            var rank = 0;
            var partTypeMappings = new List<PartTypeSwap>();
            partTypeMappingsList.ForEach(
                x =>
                {
                    var fromFabPartType = m_doc.GetElement(x.Key) as FabricationPartType;
                    if (fromFabPartType != null)
                    {
                        var toFabPartTypes = new List<FabricationPartType>();
                        foreach (var elemId in x.Value)
                        {
                            var toFabPartType = m_doc.GetElement(elemId) as FabricationPartType;
                            if (toFabPartType != null)
                            {
                                toFabPartTypes.Add(toFabPartType);
                            }
                        }
                        partTypeMappings.Add(new PartTypeSwap(fromFabPartType, toFabPartTypes, rank));
                    }
                    // The rank increases for every entry, including dropped ones, so it keeps the
                    // entry's position in the argument order: if the first source fails to
                    // resolve, the second entry gets rank 1.
                    rank++;
                });
            // The display is sorted by Description, while rank keeps the original order.
            PartTypeMappings = new ObservableCollection<PartTypeSwap>(partTypeMappings.OrderBy(x => x.Description));
            SetInlineFittingsWarningVisibility();
        }

        public void SwitchToInlineFittingsTab()
        {
            SelectedTabIndex = TAB_INDEX_INLINE_FITTINGS;
        }

        /// <summary>
        /// Disposes services and initial sizes before clearing them; profile types are only
        /// cleared. Part type and size mappings are cleaned last.
        /// </summary>
        public void CleanUp()
        {
            if (m_services != null)
            {
                m_services.ToList().ForEach(x => x.Dispose());
                m_services.Clear();
            }
            if (m_profileTypes != null)
            {
                m_profileTypes.Clear();
            }
            if (m_initialSizes != null)
            {
                m_initialSizes.ToList().ForEach(x => x.Dispose());
                m_initialSizes.Clear();
            }
            CleanUpPartTypeMappings();
            CleanUpSizeMappings();
        }

        /// <summary>
        /// Returns with the list unchanged when there are no current service ids; otherwise the
        /// first id becomes the initial service.
        /// </summary>
        private void InitServiceComboBox(FabricationPartBrowserChangedEventArgs args)
        {
            var currentServiceIds = args.GetServiceSwapOutServiceIds();
            if (currentServiceIds.Count == 0)
            {
                return;
            }
            m_initialServiceId = currentServiceIds.First();
            m_initialGroupIndex = -1;

            var partTypeIds = args.GetFabricationPartTypeIds();

            FabServices.Clear();
            var domain = args.GetServiceSwapOutDomain();
            var servicesWithMatchingDomain = GetServicesWithMatchingDomain(domain);
            servicesWithMatchingDomain.ForEach(x => FabServices.Add(x));
            // The initial service is selected only when it passed the domain filter.
            var selectedService = FabServices.FirstOrDefault(x => x.Id == m_initialServiceId);
            if (selectedService != null)
            {
                var service = m_services.FirstOrDefault(x => x.ServiceId == m_initialServiceId);
                m_initialGroupIndex = GetInitialGroupIndex(service, partTypeIds);
                // Suppression keeps InitServiceGroupComboBox from choosing its own default, so the
                // group holding the current parts wins, falling back to list position 0.
                m_suppressGroupSelection = true;
                SelectedService = selectedService;
                if (FabServiceGroups != null)
                {
                    var selectedGroup = FabServiceGroups.FirstOrDefault(x => x.GroupIndex == m_initialGroupIndex);
                    if (selectedGroup != null)
                    {
                        SelectedGroup = selectedGroup;
                    }
                    else
                    {
                        SelectedGroupIndex = 0;
                    }
                }
                m_suppressGroupSelection = false;
            }
        }

        /// <summary>
        /// For each service, only the first straight button found, scanning groups and then buttons
        /// in order, decides whether it matches. If group 0's first straight button is in another
        /// domain, the service is left out even when later groups match.
        /// </summary>
        private List<Service> GetServicesWithMatchingDomain(ConnectorDomainType domain)
        {
            var services = new List<Service>();

            m_services.ForEach(service =>
                {
                    var serviceAdded = false;
                    var straightFound = false;
                    var groupCount = service.GroupCount;
                    // straightFound ends both loops once any straight button is seen, matched or
                    // not.
                    for (var i = 0; !straightFound && i < groupCount; ++i)
                    {
                        var buttonCount = service.GetButtonCount(i);
                        for (var j = 0; !straightFound && j < buttonCount; ++j)
                        {
                            using (var button = service.GetButton(i, j))
                            {
                                if (button.IsStraight)
                                {
                                    if (domain == button.GetDomain(-1))
                                    {
                                        serviceAdded = true;
                                    }
                                    straightFound = true;
                                }
                            }
                        }
                    }
                    if (serviceAdded)
                    {
                        services.Add(new Service(service.ServiceId, service.Name, true));
                    }
                });

            return services;
        }

        /// <summary>
        /// Returns the first group, in group and button order, whose straight button contains any
        /// of the given part types, or -1. Excluded groups and buttons are not skipped, unlike
        /// GetFirstStraightButton. Resolved part types are disposed on both exits.
        /// </summary>
        private int GetInitialGroupIndex(FabricationService service, ISet<ElementId> partTypeIds)
        {
            var partTypes = new List<FabricationPartType>();
            partTypeIds.ToList()
                .ForEach(x =>
                {
                    var partType = m_doc.GetElement(x) as FabricationPartType;
                    if (partType != null)
                    {
                        partTypes.Add(partType);
                    }
                });

            var groupCount = service.GroupCount;
            for (var i = 0; i < groupCount; ++i)
            {
                var buttonCount = service.GetButtonCount(i);
                for (var j = 0; j < buttonCount; ++j)
                {
                    using (var button = service.GetButton(i, j))
                    {
                        if (button.IsStraight)
                        {
                            for (var k = 0; k < partTypes.Count; k++)
                            {
                                if (button.ContainsFabricationPartType(partTypes[k]))
                                {
                                    partTypes.ForEach(x => x.Dispose());
                                    return i;
                                }
                            }
                        }
                    }
                }
            }

            partTypes.ForEach(x => x.Dispose());

            return -1;
        }

        /// <summary>
        /// Groups without a usable straight button are left out of both the list and the straight
        /// info. Among groups whose straight profile is in m_profileTypes, the first with a
        /// size-matching condition is preferred, then the first matching one, then index 0. For
        /// example, group 0 round with no profile match, group 1 rectangular matching, group 2
        /// rectangular with a condition gives 2; without group 2 it gives 1.
        /// </summary>
        private void InitServiceGroupComboBox(int serviceId)
        {
            var fabService = m_services.FirstOrDefault(x => x.ServiceId == serviceId);
            if (fabService == null)
            {
                return;
            }

            m_serviceGroupStraightInfo.Clear();

            var groupWithConditionIdx = -1;
            var groupWithoutConditionIdx = -1;
            var serviceGroups = new ObservableCollection<ServiceGroup>();
            var groupCount = fabService.GroupCount;
            for (var i = 0; i < groupCount; ++i)
            {
                // The button returned by GetFirstStraightButton is owned here and disposed at the
                // end of each iteration.
                using (var fabStraightButton = GetFirstStraightButton(fabService, i))
                {
                    if (fabStraightButton == null)
                    {
                        continue;
                    }
                    if (m_profileTypes != null)
                    {
                        if (m_profileTypes.Contains(fabStraightButton.GetProfileType(-1, -1)))
                        {
                            if (groupWithoutConditionIdx < 0)
                            {
                                groupWithoutConditionIdx = i;
                            }
                            if (groupWithConditionIdx < 0 && HasCondition(fabStraightButton))
                            {
                                groupWithConditionIdx = i;
                            }
                        }
                    }
                    var serviceGroup = new ServiceGroup(fabService, i);
                    serviceGroups.Add(serviceGroup);

                    m_serviceGroupStraightInfo.Add(new ServiceGroupStraightInfo
                    {
                        GroupIndex = i,
                        IsProductList = fabStraightButton.GetIsProductList(-1),
                        ProfileType = fabStraightButton.GetProfileType(-1, -1),
                        ServiceId = serviceId,
                    });
                }
            }

            FabServiceGroups = serviceGroups;

            // Skipped while InitServiceComboBox applies the initial group itself.
            if (!m_suppressGroupSelection)
            {
                if (groupWithConditionIdx < 0)
                {
                    groupWithConditionIdx = groupWithoutConditionIdx;
                }
                if (groupWithConditionIdx < 0)
                {
                    groupWithConditionIdx = 0;
                }
                // If the chosen index has no entry, for example because that group has no straight
                // button, the index is applied as a list position instead.
                var group = serviceGroups.FirstOrDefault(x => x.GroupIndex == groupWithConditionIdx);
                if (group != null)
                {
                    SelectedGroup = group;
                }
                else
                {
                    SelectedGroupIndex = groupWithConditionIdx;
                }
            }
        }

        /// <summary>
        /// True when any condition of the button accepts the width and depth of any initial size;
        /// false when there are no initial sizes or no button.
        /// </summary>
        private bool HasCondition(FabricationServiceButton button)
        {
            if (m_initialSizes == null || button == null)
            {
                return false;
            }
            var numCondition = button.ConditionCount;
            for (var i = 0; i < numCondition; ++i)
            {
                foreach (var m in m_initialSizes)
                {
                    if (button.IsSizeValidForCondition(i, m.WidthDiameter, m.Depth))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Visible when any mapping lacks a chosen swap-out; an empty list leaves it Collapsed,
        /// which permits finishing.
        /// </summary>
        private void SetInlineFittingsWarningVisibility()
        {
            var visibility = Visibility.Collapsed;
            foreach (var x in PartTypeMappings)
            {
                if (x.SelectedSwapOut != null)
                {
                    continue;
                }
                visibility = Visibility.Visible;
                break;
            }
            InlineFittingsWarningVisibility = visibility;
        }

        /// <summary>
        /// Returns the first straight, non-excluded button of a non-excluded group, or null. Every
        /// other button fetched is disposed here, and the caller must dispose the returned one.
        /// </summary>
        private FabricationServiceButton GetFirstStraightButton(FabricationService service, int group)
        {
            if (service == null)
            {
                return null;
            }

            if (service.IsGroupExcluded(group))
            {
                return null;
            }

            var buttonCount = service.GetButtonCount(group);
            for (var i = 0; i < buttonCount; ++i)
            {
                var btn = service.GetButton(group, i);
                if (btn == null)
                {
                    continue;
                }

                if (btn.IsStraight && !btn.IsExcluded())
                {
                    return btn;
                }
                btn.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Disposes each mapping's part type before clearing; then resets the warning to Collapsed,
        /// which also allows finishing when a document is set.
        /// </summary>
        private void CleanUpPartTypeMappings()
        {
            if (PartTypeMappings != null)
            {
                // NOTE: PartTypeSwap is related to the SwapType, we must Dispose it before we clear.
                PartTypeMappings.ToList().ForEach(x => x.fabPartType.Dispose());
                PartTypeMappings.Clear();
            }
            InlineFittingsWarningVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clearing size mappings is handled by the sizes view model.
        /// </summary>
        private void CleanUpSizeMappings()
        {
            ViewModelStore.Instance.FabPartSwapOutSizesForChangeServiceViewModel.CleanUp();
        }

        #endregion Assistive Methods

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local keeps a subscriber removed between the null check and the
        /// call from causing a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            //IF no binding happens, the return is null
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged
    }
}
