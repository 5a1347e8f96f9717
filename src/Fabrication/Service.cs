/*
 * View-model classes for the Fabrication Part Browser tree and its settings. A Service holds
 * ServiceGroups, and a ServiceGroup holds ServiceButtons. Each ServiceButton wraps a
 * FabricationServiceButton, and a ServiceButtonCondition wraps one condition of such a button.
 * Exclusion state is not kept in these wrappers: group and button exclusions are read from and
 * written to the underlying service objects on each access. Shared takeoff and routing flags are
 * static and announced through StaticPropertyChanged, the event shape WPF uses for binding to
 * static properties; button properties that depend on them are re-raised per listed button.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using FabricationPartBrowser;

namespace Fabrication
{
    /// <summary>
    /// Top-level tree node. Children is created only by the three-argument constructor, so AddGroup
    /// needs that constructor, while CleanUp also tolerates the parameterless one.
    /// </summary>
    public class Service
    {
        #region Properties
        /// <summary>
        /// Service Id
        /// </summary>
        public int Id
        { get; set; }

        /// <summary>
        /// Service Name
        /// </summary>
        public String Name
        { get; set; }

        /// <summary>
        /// To indicate if the service is checked to show in Fabrication Part Browser.
        /// </summary>
        public bool Checked
        { get; set; }

        /// <summary>
        /// Indicates if the service is used.
        /// </summary>
        public bool Used
        { get; set; }

        /// <summary>
        /// Child service Groups
        /// </summary>
        public ObservableCollection<ServiceGroup> Children
        { get; set; }
        #endregion
        #region Constructor
        public Service()
        {
        }
        public Service(int id, string name, bool check)
        {
            Id = id;
            Name = name;
            Checked = check;
            // Used starts false for each new service; nothing in this class changes it.
            Used = false;

            if (Children == null)
            {
                Children = new ObservableCollection<ServiceGroup>();
            }
        }

        /// <summary>
        /// A null group is skipped but the count is still returned; with two groups present,
        /// AddGroup(null) returns 2 and AddGroup(g) returns 3.
        /// </summary>
        public int AddGroup(ServiceGroup st)
        {
            if (st != null)
            {
                Children.Add(st);
            }

            return Children.Count;
        }

        /// <summary>
        /// WPF shows this Name when a Service is displayed without a template.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public bool IsService
        {
            get { return true; }
        }

        /// <summary>
        /// Each group disposes its buttons' underlying objects, while the group and button wrappers
        /// stay in their Children collections.
        /// </summary>
        public void CleanUp()
        {
            if (Children != null)
            {
                foreach (ServiceGroup sg in Children)
                {
                    sg.CleanUp();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Bindable wrapper for one FabricationServiceButton. Static flags shared by all buttons
    /// combine with the button's own validity to decide whether it can be used and how it is drawn.
    /// </summary>
    public class ServiceButton : INotifyPropertyChanged
    {
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static properties have no instance, so the sender is null and only the property name
        /// identifies what changed.
        /// </summary>
        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            if (StaticPropertyChanged != null)
            {
                StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Shared across all ServiceButton instances; ServiceButtonCondition has its own flag of
        /// the same name, and the two are not linked.
        /// </summary>
        private static bool _canTakeoff = true;

        private static bool _isRouting = false;

        /// <summary>
        /// True only if we're currently routing.  If this is true, it means we
        /// cannot update the currently placed element.
        /// </summary>
        public static bool IsRouting
        {
            get { return _isRouting; }
            set
            {
                if (_isRouting != value)
                {
                    _isRouting = value;

                    // IsNotRouting is derived from IsRouting, so both names are raised on every
                    // change.
                    NotifyStaticPropertyChanged("IsRouting");
                    NotifyStaticPropertyChanged("IsNotRouting");
                }
            }
        }

        /// <summary>
        /// True if we can currently get parts.
        /// </summary>
        public static bool CanTakeoff
        {
            get { return _canTakeoff; }

            set
            {
                if (_canTakeoff != value)
                {
                    _canTakeoff = value;
                    NotifyStaticPropertyChanged("CanTakeoff");

                    // Update the bindings for all the buttons
                    if (FabPartUtility.FabUserControl != null && FabPartUtility.FabUserControl.ButtonListView != null && FabPartUtility.FabUserControl.ButtonListView.ItemsSource != null)
                    {
                        // AllowTakeoff and the properties derived from it read this static flag,
                        // so each listed button must raise its own change events. Buttons outside
                        // ButtonListView.ItemsSource are not refreshed, and every item there must
                        // be a ServiceButton because foreach casts each one.
                        foreach (ServiceButton button in FabPartUtility.FabUserControl.ButtonListView.ItemsSource)
                        {
                            button.UpdateTakeoffDependencies();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ButtonImage is included because it switches to grayscale when takeoff is not allowed.
        /// </summary>
        private void UpdateTakeoffDependencies()
        {
            NotifyPropertyChanged("AllowTakeoff");
            NotifyPropertyChanged("TextOpacity");
            NotifyPropertyChanged("ButtonOpacity");
            NotifyPropertyChanged("ButtonImage");
        }

        /// <summary>
        /// True only if we're not currently routing.
        /// </summary>
        public static bool IsNotRouting
        { get { return !IsRouting; } }

        /// <summary>
        /// Announced only through StaticPropertyChanged; no instance property depends on it.
        /// </summary>
        private static bool _isCheckboxEnabled = false;

        /// <summary>
        /// True if the checkbox should be enabled.  This is true when the settings dialog is visible.
        /// </summary>
        public static bool IsCheckboxEnabled
        {
            get { return _isCheckboxEnabled; }
            set
            {
                if (_isCheckboxEnabled != value)
                {
                    _isCheckboxEnabled = value;
                    NotifyStaticPropertyChanged("IsCheckboxEnabled");
                }
            }
        }

        public string Name
        { get; set; }

        public bool IsValid
        { get; set; }

        /// <summary>
        /// True if a button is valid, and is not disabled for any reason by the Revit API.
        /// </summary>
        public bool IsEnabled
        { get; set; }

        /// <summary>
        /// The name of the checkbook used for the exclusion name.
        /// Hard coded since this must be constant between different Revit instances and not depend on localization.
        /// </summary>
        public string ExclusionCheckboxName
        { get; private set; }

        /// <summary>
        /// The getter asks the wrapped button each time, and the setter writes through to the
        /// owning service.
        /// </summary>
        public bool IsExcludedBtn
        {
            get
            {
                return fabServiceButton.IsExcluded();
            }
            set
            {
                bool isExcluded = fabServiceButton.IsExcluded();

                if (isExcluded != value)
                {
                    // Get the real service button.  We cannot use this button, since the wrappers may
                    // shift around during GetServices calls.

                    FabricationService realService = FabPartUtility.FabUserControl.m_fabServices.FirstOrDefault(x => x.ServiceId == fabServiceButton.ServiceId);
                    // If the service is no longer in m_fabServices, the change is dropped and no
                    // change event is raised.
                    if (realService == null) return;

                    // The button is addressed by the group index and button index taken from the
                    // wrapped button.
                    realService.OverrideServiceButtonExclusion(fabServiceButton.GroupIndex, fabServiceButton.ButtonIndex, value);
                    NotifyPropertyChanged("IsExcludedBtn");
                }
            }
        }

        /// <summary>
        /// The tooltip, if the button is not valid.
        /// </summary>
        public string UnsupportedTooltip
        { get; set; }

        /// <summary>
        /// The underlying ServiceButton.
        /// </summary>
        public FabricationServiceButton fabServiceButton;

        #region Constructor
        public ServiceButton()
        {
        }

        public ServiceButton(FabricationServiceButton button)
        {
            Name = button.Name;
            fabServiceButton = button;
            IsValid = fabServiceButton.IsValid();
            // IsEnabled starts equal to IsValid, and an invalid button also gets the unsupported
            // tooltip.
            IsEnabled = IsValid;
            UnsupportedTooltip = null;

            if (!IsValid)
            {
                UnsupportedTooltip = FabricationPartBrowser.Properties.Resources.StringUnsupportedContent;
            }

            // Make the exclusion check names for UI automation based off the service ID and the button path.
            string exclusionCheckboxName = "ButtonExclusionCheckbox_" + Name + "_" + fabServiceButton.ServiceId + "_" + fabServiceButton.GroupIndex + "_" + fabServiceButton.ButtonIndex;
            // For example, a button named Elbow in service 3, group 1, position 4 gets
            // "ButtonExclusionCheckbox_Elbow_3_1_4".
            ExclusionCheckboxName = exclusionCheckboxName;
        }

        /// <summary>
        /// The image is fetched from the wrapped button on every read and the bitmap is disposed
        /// when the getter returns. Null is returned when there is no button, no image, or the
        /// conversion does not yield a BitmapSource.
        /// </summary>
        public ImageSource ButtonImage
        {
            get
            {
                if (fabServiceButton != null)
                {
                    using (Bitmap image = fabServiceButton.GetImage())
                    {
                        if (image != null)
                        {
                            BitmapSource bm = FabPartUtility.ChangeBitmapToImageSource(image) as BitmapSource;
                            if (bm != null)
                            {
                                if (AllowTakeoff && IsEnabled)
                                {
                                    return bm;
                                }
                                else
                                {
                                    // Buttons that cannot take off, or that are disabled, are
                                    // shown as a Gray32Float copy of the same image.
                                    return new FormatConvertedBitmap(bm, PixelFormats.Gray32Float, null, 0);
                                }
                            }
                        }
                    }
                }

                return null;
            }
        }

        public override string ToString()
        {
            if (fabServiceButton != null)
            {
                return fabServiceButton.Name;
            }
            else
            {
                // Fallback text used when no underlying button is set, as with the parameterless
                // constructor.
                return "BUTTON NAME IS NOT DEFINED";
            }
        }

        #endregion
        /// <summary>
        /// The opacity used for ToggleButtons that are not the current button.
        /// </summary>
        public double ButtonOpacity
        {
            get
            {
                // Depends only on AllowTakeoff, not on IsEnabled, so a valid button that has been
                // disabled keeps full opacity.
                if (!AllowTakeoff) return 0.25;
                else return 1.0;
            }
        }

        /// <summary>
        /// The opacity used for Text on toggle buttons.
        /// </summary>
        public double TextOpacity
        {
            get
            {
                // Text dims less than the button: 0.5 against 0.25 when takeoff is not allowed.
                if (!AllowTakeoff) return 0.5;
                else return 1.0;
            }
        }
        
        /// <summary>
        /// True if the button can be used to get parts.
        /// </summary>
        public bool AllowTakeoff
        {
            // False while the shared CanTakeoff is off, or whenever this button's IsValid is
            // false.
            get { return CanTakeoff && IsValid; }
        }

        public bool IsServiceButton
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Settable only within this assembly; until set it holds Visible, the default Visibility
        /// value.
        /// </summary>
        public Visibility CheckBoxIsVisible { get; internal set; }
    }

    /// <summary>
    /// Bindable wrapper for one condition of a service button, supplying its display name, image
    /// and size-range text.
    /// </summary>
    public class ServiceButtonCondition : INotifyPropertyChanged
    {
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        
        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            if (StaticPropertyChanged != null)
            {
                StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Independent of ServiceButton.CanTakeoff; setting one leaves the other unchanged, and
        /// only the static event is raised here.
        /// </summary>
        private static bool _canTakeoff = true;
        public static bool CanTakeoff
        {
            get { return _canTakeoff; }

            set
            {
                if (_canTakeoff != value)
                {
                    _canTakeoff = value;
                    NotifyStaticPropertyChanged("CanTakeoff");
                }
            }
        }

        public string Name
        { get; set; }

        public int conditionIndex
        { get; set; }

        /// <summary>
        /// True if the button can be used to get parts.
        /// </summary>
        public bool AllowTakeoff
        {
            get { return CanTakeoff; }
        }

        public ServiceButton serviceButton;

        #region Constructor
        public ServiceButtonCondition()
        {
        }

        public ServiceButtonCondition(ServiceButton sb, int index)
        {
            // With no button, or no wrapped button, the fields keep their defaults: Name null,
            // conditionIndex 0 and serviceButton null.
            if (sb != null && sb.fabServiceButton != null)
            {
                int numConditions = sb.fabServiceButton.ConditionCount;

                // Any index outside 0 to ConditionCount-1 falls back to 0; with three conditions,
                // both 5 and -1 become 0.
                if (index < 0 || index >= numConditions)
                {
                    index = 0;
                }
                
                // A description of Short and a condition name of Tee give the name "Short: Tee".
                Name = sb.fabServiceButton.GetConditionDescription(index) + ": " + sb.fabServiceButton.GetConditionName(index);

                conditionIndex = index;
                serviceButton = sb;
            }
        }
        
        public ImageSource ConditionImage
        {
            get
            {
                if (serviceButton != null)
                {
                    FabricationServiceButton fsb = serviceButton.fabServiceButton;
                    if (fsb != null)
                    {
                        int numConditions = fsb.ConditionCount;
                        // The range is checked again against the current count because
                        // conditionIndex has a public setter.
                        if (conditionIndex >= 0 && conditionIndex < numConditions)
                        {
                            using (Bitmap conditionBitmap = fsb.GetConditionImage(conditionIndex))
                            {
                                if (conditionBitmap != null)
                                {
                                    return FabPartUtility.ChangeBitmapToImageSource(conditionBitmap);
                                }
                            }
                        }
                    }
                }

                return null;
            }
        }

        public String SizeRange
        {
            get
            {
                return getSizeRange();
            }
        }

        /// <summary>
        /// Returns empty text when there is no current document, no button or a negative index.
        /// Otherwise the text comes from UIFabricationUtils, with null passed as the last argument.
        /// </summary>
        private String getSizeRange()
        {
            string sizeString = "";

            Document doc = GlobalInfo.CurrentDoc;
            if (doc != null && serviceButton != null && serviceButton.fabServiceButton != null && conditionIndex >= 0)
            {
                
                sizeString = UIFabricationUtils.GetConditionSizeDescription(doc, serviceButton.fabServiceButton, conditionIndex, null);
            }

            return sizeString;
        }

        public override string ToString()
        {
            return Name;
        }
        #endregion
    }

    /// <summary>
    /// A collection of service buttons in a group
    /// </summary>
    public class ServiceGroup : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The underlying FabricationService.
        /// </summary>
        internal readonly FabricationService m_service;

        /// <summary>
        /// The name of the exclusion checkbox for this group.
        /// Hard coded since this must be constant between different Revit instances and not depend on localization.
        /// </summary>
        public string GroupExclusionCheckboxName
        { get; private set; }

        /// <summary>
        /// Returns 0 when the group has no service, as after the parameterless constructor.
        /// </summary>
        public int GetServiceId()
        {
            if (m_service != null)
                return m_service.ServiceId;
            return 0;
        }

        public string Name
        { get; set; }

        public ObservableCollection<ServiceButton> Children
        { get; set; }

        public int GroupIndex
        { get; set; }

        /// <summary>
        /// Reads and writes go to m_service, which only the two-argument constructor sets.
        /// </summary>
        public bool IsGroupExcluded
        {
            get
            {
                return m_service.IsGroupExcluded(GroupIndex);
            }
            set
            {
                if (m_service.IsGroupExcluded(GroupIndex) != value)
                {
                    // Set the exclusions that we want.
                    List<int> exclusions = new List<int>();

                    // The service receives the complete set of excluded groups, so the list is
                    // rebuilt. Every other group keeps its current state, and this group is
                    // included only when value is true. With four groups and groups 1 and 3
                    // excluded, excluding group 2 sends [1, 2, 3]; un-excluding group 3 sends [1].
                    int numGroups = m_service.GroupCount;
                    for (int ii = 0; ii < numGroups; ii++)
                    {
                        if (ii == GroupIndex)
                        {
                            if (value) exclusions.Add(ii);
                        }
                        else if (m_service.IsGroupExcluded(ii))
                        {
                            exclusions.Add(ii);
                        }
                    }

                    m_service.SetServiceGroupExclusions(exclusions);
                    NotifyPropertyChanged("IsGroupExcluded");
                }
                else
                {
                    // Raised even when nothing changed, so a bound checkbox rereads the stored
                    // state.
                    NotifyPropertyChanged("IsGroupExcluded");
                }
            }
        }
        #region Constructor

        public ServiceGroup()
        {
            Name = "";
            // -1 marks a group that is not tied to any position in a service.
            GroupIndex = -1;
        }

        /// <summary>
        /// Builds the group at position groupIndex of the service; for service 3, group 1, the
        /// exclusion checkbox name is "GroupExclusionCheckbox_3_1".
        /// </summary>
        public ServiceGroup(FabricationService service, int groupIndex)
        {
            m_service = service;
            Name = service.GetGroupName(groupIndex);
            GroupIndex = groupIndex;

            if (Children == null)
            {
                Children = new ObservableCollection<ServiceButton>();
            }

            // Hard code "GroupExclusionCheckbox" since localization will have different label names
            GroupExclusionCheckboxName = "GroupExclusionCheckbox_" + service.ServiceId + "_" + groupIndex;
        }

        /// <summary>
        /// Like AddGroup, it skips null and returns the count after the call.
        /// </summary>
        public int AddButton(ServiceButton sb)
        {
            if (sb != null)
            {
                Children.Add(sb);
            }
            return Children.Count;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Disposes each button's FabricationServiceButton but leaves the wrappers in Children, so
        /// reading their image or exclusion properties afterwards would reach disposed objects.
        /// </summary>
        public void CleanUp()
        {
            if (Children != null)
            {
                foreach (ServiceButton sb in Children)
                {
                    sb.fabServiceButton.Dispose();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Default pair made of an empty Service and an empty ServiceGroup. The Service has no Children
    /// list, and the group has no service, an empty Name and a GroupIndex of -1.
    /// </summary>
    public class PartBrowserSettings
    {
        #region Propertities

        public Service service
        { get; set; }

        public ServiceGroup serviceGroup
        { get; set; }
        #endregion

        public PartBrowserSettings()
        {
            service = new Service();
            serviceGroup = new ServiceGroup();
        }
    }
}
