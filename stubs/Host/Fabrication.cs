// Stand-in for the host application's fabrication API (namespaces Autodesk.Revit.DB and
// Autodesk.Revit.DB.Fabrication): configurations installed on this machine, the configuration
// element of a document with its loaded services and routing exclusions, services, buttons and
// part types. The host hands out a new wrapper on each call, which its caller disposes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A fabrication configuration installed on this machine (or the one a document was loaded from).
    /// </summary>
    public class FabricationConfigurationInfo
    {
        private static readonly List<FabricationConfigurationInfo> s_installed = new List<FabricationConfigurationInfo>();
        private static readonly FabricationConfigurationInfo s_none = new FabricationConfigurationInfo(string.Empty, 0.0, string.Empty, new string[0], new FabricationService[0]);

        private readonly List<string> m_profiles;

        public FabricationConfigurationInfo(string name, double version, string description, IEnumerable<string> profiles, IEnumerable<FabricationService> services)
        {
            Name = name;
            Version = version;
            Description = description;
            m_profiles = profiles.ToList();
            Services = services.ToList();
        }

        public string Name { get; private set; }
        public double Version { get; private set; }
        public string Description { get; private set; }

        internal IList<FabricationService> Services { get; private set; }

        internal static FabricationConfigurationInfo None
        {
            get { return s_none; }
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Name);
        }

        public IList<string> GetProfiles()
        {
            return m_profiles.ToList();
        }

        /// <summary>
        /// Installs a configuration on this machine, in place of an installed one of the same name.
        /// </summary>
        public static void Install(FabricationConfigurationInfo info)
        {
            s_installed.RemoveAll(x => x.Name == info.Name);
            s_installed.Add(info);
        }

        public static IList<FabricationConfigurationInfo> GetAllFabricationConfigurations()
        {
            return s_installed.ToList();
        }

        /// <summary>
        /// The installed configuration that a document's configuration was loaded from, or null.
        /// </summary>
        public static FabricationConfigurationInfo FindSourceFabricationConfiguration(FabricationConfigurationInfo info)
        {
            if (info == null || !info.IsValid())
            {
                return null;
            }
            return s_installed.FirstOrDefault(x => x.Name == info.Name);
        }
    }

    public class ConfigurationReloadInfo
    {
        public bool ProfileNotAvailable { get; internal set; }

        public int Disconnects { get; internal set; }
    }

    /// <summary>
    /// The fabrication configuration element of a project document.
    /// </summary>
    public class FabricationConfiguration : Element
    {
        private FabricationConfigurationInfo m_info = FabricationConfigurationInfo.None;
        private string m_profile = string.Empty;
        private HashSet<int> m_loadedServiceIds = new HashSet<int>();
        private readonly Dictionary<int, HashSet<int>> m_groupExclusions = new Dictionary<int, HashSet<int>>();
        private readonly HashSet<Tuple<int, int, int>> m_buttonExclusions = new HashSet<Tuple<int, int, int>>();

        internal FabricationConfiguration()
        {
        }

        /// <summary>
        /// Changes each time the configuration or its loaded services change.
        /// </summary>
        public int LastModifiedDate { get; private set; }

        public static FabricationConfiguration GetFabricationConfiguration(Document document)
        {
            return document.FabricationConfiguration;
        }

        public bool HasValidConfiguration()
        {
            return m_info.IsValid();
        }

        public FabricationConfigurationInfo GetFabricationConfigurationInfo()
        {
            return m_info;
        }

        public string GetProfile()
        {
            return m_profile;
        }

        /// <summary>
        /// Fabrication parts block swapping the configuration.
        /// </summary>
        public bool CanBeSwapped()
        {
            return Document.FabricationRequests.PlacedParts.Count == 0;
        }

        /// <summary>
        /// Loads the configuration with the profile ("" for the global profile); null sets none.
        /// </summary>
        public void SetConfiguration(FabricationConfigurationInfo info, string profile)
        {
            Change(info ?? FabricationConfigurationInfo.None, profile, new HashSet<int>());
        }

        /// <summary>
        /// Loads the configuration again from its installed source.
        /// </summary>
        public ConfigurationReloadInfo ReloadConfiguration()
        {
            FabricationConfigurationInfo source = FabricationConfigurationInfo.FindSourceFabricationConfiguration(m_info);
            if (source == null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The source of the fabrication configuration is not found.");
            }
            ConfigurationReloadInfo reloadInfo = new ConfigurationReloadInfo();
            reloadInfo.ProfileNotAvailable = m_profile.Length > 0 && !source.GetProfiles().Contains(m_profile);
            Change(source, m_profile, new HashSet<int>(m_loadedServiceIds.Where(id => source.Services.Any(s => s.ServiceId == id))));
            return reloadInfo;
        }

        public void LoadServices(IList<int> serviceIds)
        {
            if (serviceIds.Any(id => m_info.Services.All(s => s.ServiceId != id)))
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("A service is not in the fabrication configuration.");
            }
            Change(m_info, m_profile, new HashSet<int>(m_loadedServiceIds.Union(serviceIds)));
        }

        /// <summary>
        /// Services in use stay loaded.
        /// </summary>
        public void UnloadServices(IList<int> serviceIds)
        {
            IEnumerable<int> used = GetAllUsedServices().Select(s => s.ServiceId);
            Change(m_info, m_profile, new HashSet<int>(m_loadedServiceIds.Except(serviceIds.Except(used))));
        }

        private void Change(FabricationConfigurationInfo info, string profile, HashSet<int> loadedServiceIds)
        {
            FabricationConfigurationInfo oldInfo = m_info;
            string oldProfile = m_profile;
            HashSet<int> oldLoaded = m_loadedServiceIds;
            Document.Modify(() =>
            {
                m_info = oldInfo;
                m_profile = oldProfile;
                m_loadedServiceIds = oldLoaded;
                LastModifiedDate--;
            });
            m_info = info;
            m_profile = profile;
            m_loadedServiceIds = loadedServiceIds;
            LastModifiedDate++;
        }

        public IList<FabricationService> GetAllServices()
        {
            return m_info.Services.Select(s => s.Wrap(this)).ToList();
        }

        public IList<FabricationService> GetAllLoadedServices()
        {
            return m_info.Services.Where(s => m_loadedServiceIds.Contains(s.ServiceId)).Select(s => s.Wrap(this)).ToList();
        }

        /// <summary>
        /// Loaded services that parts placed in the document belong to.
        /// </summary>
        public IList<FabricationService> GetAllUsedServices()
        {
            HashSet<int> used = new HashSet<int>(Document.FabricationRequests.PlacedParts.Select(p => p.ServiceId));
            return GetAllLoadedServices().Where(s => used.Contains(s.ServiceId)).ToList();
        }

        public FabricationService GetService(int serviceId)
        {
            return GetAllLoadedServices().FirstOrDefault(s => s.ServiceId == serviceId);
        }

        internal bool IsGroupExcluded(int serviceId, int groupIndex)
        {
            HashSet<int> groups;
            return m_groupExclusions.TryGetValue(serviceId, out groups) && groups.Contains(groupIndex);
        }

        internal void SetGroupExclusions(int serviceId, IEnumerable<int> groupIndices)
        {
            m_groupExclusions[serviceId] = new HashSet<int>(groupIndices);
        }

        /// <summary>
        /// A button is excluded when its group is, or when it is excluded itself.
        /// </summary>
        internal bool IsButtonExcluded(int serviceId, int groupIndex, int buttonIndex)
        {
            return IsGroupExcluded(serviceId, groupIndex) || m_buttonExclusions.Contains(Tuple.Create(serviceId, groupIndex, buttonIndex));
        }

        internal void SetButtonExcluded(int serviceId, int groupIndex, int buttonIndex, bool exclude)
        {
            Tuple<int, int, int> key = Tuple.Create(serviceId, groupIndex, buttonIndex);
            if (exclude)
            {
                m_buttonExclusions.Add(key);
            }
            else
            {
                m_buttonExclusions.Remove(key);
            }
        }

        internal void ResetExclusions(int serviceId)
        {
            m_groupExclusions.Remove(serviceId);
            m_buttonExclusions.RemoveWhere(x => x.Item1 == serviceId);
        }
    }

    /// <summary>
    /// A service of a configuration: named groups of buttons. Built with the public constructor and
    /// AddGroup and AddButton; the configuration hands out wrappers of it.
    /// </summary>
    public class FabricationService : IDisposable
    {
        private class Data
        {
            public int ServiceId;
            public string Name;
            public List<string> GroupNames = new List<string>();
            public List<List<FabricationServiceButton>> Buttons = new List<List<FabricationServiceButton>>();
        }

        private Data m_data;
        private readonly FabricationConfiguration m_configuration;

        public FabricationService(int serviceId, string name)
        {
            m_data = new Data { ServiceId = serviceId, Name = name };
        }

        private FabricationService(Data data, FabricationConfiguration configuration)
        {
            m_data = data;
            m_configuration = configuration;
        }

        internal FabricationService Wrap(FabricationConfiguration configuration)
        {
            return new FabricationService(m_data, configuration);
        }

        public int AddGroup(string name)
        {
            m_data.GroupNames.Add(name);
            m_data.Buttons.Add(new List<FabricationServiceButton>());
            return m_data.GroupNames.Count - 1;
        }

        public int AddButton(int groupIndex, FabricationServiceButton button)
        {
            List<FabricationServiceButton> buttons = m_data.Buttons[groupIndex];
            button.Place(m_data.ServiceId, groupIndex, buttons.Count);
            buttons.Add(button);
            return buttons.Count - 1;
        }

        public bool IsValidObject
        {
            get { return m_data != null; }
        }

        public int ServiceId
        {
            get { return m_data.ServiceId; }
        }

        public string Name
        {
            get { return m_data.Name; }
        }

        public int GroupCount
        {
            get { return m_data.GroupNames.Count; }
        }

        public string GetGroupName(int groupIndex)
        {
            return m_data.GroupNames[groupIndex];
        }

        public int GetButtonCount(int groupIndex)
        {
            return m_data.Buttons[groupIndex].Count;
        }

        public FabricationServiceButton GetButton(int groupIndex, int buttonIndex)
        {
            return m_data.Buttons[groupIndex][buttonIndex].Wrap(m_configuration);
        }

        public bool IsGroupExcluded(int groupIndex)
        {
            return m_configuration != null && m_configuration.IsGroupExcluded(ServiceId, groupIndex);
        }

        /// <summary>
        /// The given groups are excluded from routing and the others are not.
        /// </summary>
        public void SetServiceGroupExclusions(IList<int> groupIndices)
        {
            m_configuration.SetGroupExclusions(ServiceId, groupIndices);
        }

        public void OverrideServiceButtonExclusion(int groupIndex, int buttonIndex, bool exclude)
        {
            m_configuration.SetButtonExcluded(ServiceId, groupIndex, buttonIndex, exclude);
        }

        public void ResetServiceExclusionOverrides()
        {
            m_configuration.ResetExclusions(ServiceId);
        }

        public void Dispose()
        {
            m_data = null;
        }
    }

    /// <summary>
    /// A button of a service group and its conditions (size ranges). Built with the public
    /// constructor, its setters and AddCondition before it is added to a service.
    /// </summary>
    public class FabricationServiceButton : IDisposable
    {
        private class Condition
        {
            public string Name;
            public string Description;
            public double From;
            public double To;
        }

        private class Data
        {
            public string Name;
            public int ServiceId = -1;
            public int GroupIndex = -1;
            public int ButtonIndex = -1;
            public bool IsValid = true;
            public bool IsStraight;
            public bool IsProductList;
            public ConnectorDomainType Domain;
            public ConnectorProfileType ProfileType;
            public List<Condition> Conditions = new List<Condition>();
        }

        private Data m_data;
        private readonly FabricationConfiguration m_configuration;

        public FabricationServiceButton(string name)
        {
            m_data = new Data { Name = name };
            ConditionIndex = -1;
        }

        private FabricationServiceButton(Data data, FabricationConfiguration configuration)
        {
            m_data = data;
            m_configuration = configuration;
            ConditionIndex = -1;
        }

        internal FabricationServiceButton Wrap(FabricationConfiguration configuration)
        {
            return new FabricationServiceButton(m_data, configuration);
        }

        internal void Place(int serviceId, int groupIndex, int buttonIndex)
        {
            m_data.ServiceId = serviceId;
            m_data.GroupIndex = groupIndex;
            m_data.ButtonIndex = buttonIndex;
        }

        /// <summary>
        /// Adds a condition for sizes from 'from' to 'to' (feet); returns its index.
        /// </summary>
        public int AddCondition(string name, string description, double from, double to)
        {
            m_data.Conditions.Add(new Condition { Name = name, Description = description, From = from, To = to });
            return m_data.Conditions.Count - 1;
        }

        public bool IsValidObject
        {
            get { return m_data != null; }
        }

        public string Name
        {
            get { return m_data.Name; }
        }

        public int ServiceId
        {
            get { return m_data.ServiceId; }
        }

        public int GroupIndex
        {
            get { return m_data.GroupIndex; }
        }

        public int ButtonIndex
        {
            get { return m_data.ButtonIndex; }
        }

        /// <summary>
        /// The condition chosen for the next part placed from this button; -1 when none is chosen.
        /// </summary>
        public int ConditionIndex { get; set; }

        public int ConditionCount
        {
            get { return m_data.Conditions.Count; }
        }

        public bool IsStraight
        {
            get { return m_data.IsStraight; }
            set { m_data.IsStraight = value; }
        }

        public bool IsProductList
        {
            set { m_data.IsProductList = value; }
        }

        public ConnectorDomainType Domain
        {
            set { m_data.Domain = value; }
        }

        public ConnectorProfileType ProfileType
        {
            set { m_data.ProfileType = value; }
        }

        /// <summary>
        /// False for a button the host cannot make parts from.
        /// </summary>
        public bool Valid
        {
            set { m_data.IsValid = value; }
        }

        public bool IsValid()
        {
            return m_data.IsValid;
        }

        public bool IsExcluded()
        {
            return m_configuration != null && m_configuration.IsButtonExcluded(ServiceId, GroupIndex, ButtonIndex);
        }

        public string GetConditionName(int condition)
        {
            return m_data.Conditions[condition].Name;
        }

        public string GetConditionDescription(int condition)
        {
            return m_data.Conditions[condition].Description;
        }

        internal double GetConditionFrom(int condition)
        {
            return m_data.Conditions[condition].From;
        }

        internal double GetConditionTo(int condition)
        {
            return m_data.Conditions[condition].To;
        }

        /// <summary>
        /// Whether a size (width or diameter) falls in the condition's range; the depth is not ranged.
        /// </summary>
        public bool IsSizeValidForCondition(int condition, double widthDiameter, double depth)
        {
            return widthDiameter >= m_data.Conditions[condition].From && widthDiameter <= m_data.Conditions[condition].To;
        }

        public ConnectorDomainType GetDomain(int condition)
        {
            return m_data.Domain;
        }

        public ConnectorProfileType GetProfileType(int condition, int connector)
        {
            return m_data.ProfileType;
        }

        public bool GetIsProductList(int condition)
        {
            return m_data.IsProductList;
        }

        public bool ContainsFabricationPartType(FabricationPartType partType)
        {
            return partType.ServiceId == ServiceId && partType.GroupIndex == GroupIndex && partType.ButtonIndex == ButtonIndex;
        }

        /// <summary>
        /// The stand-in has no button images.
        /// </summary>
        public Bitmap GetImage()
        {
            return null;
        }

        public Bitmap GetConditionImage(int condition)
        {
            return null;
        }

        public void Dispose()
        {
            m_data = null;
        }
    }

    /// <summary>
    /// The part type made from a button and one of its conditions.
    /// </summary>
    public class FabricationPartType : Element
    {
        private FabricationPartType(FabricationServiceButton button, int condition)
        {
            ServiceId = button.ServiceId;
            GroupIndex = button.GroupIndex;
            ButtonIndex = button.ButtonIndex;
            Condition = condition;
            FamilyName = condition >= 0 && condition < button.ConditionCount ? button.Name + " " + button.GetConditionName(condition) : button.Name;
        }

        internal int ServiceId { get; private set; }
        internal int GroupIndex { get; private set; }
        internal int ButtonIndex { get; private set; }
        internal int Condition { get; private set; }

        public string FamilyName { get; private set; }

        /// <summary>
        /// The stand-in has no preview images.
        /// </summary>
        public Bitmap GetPreviewImage(Size size)
        {
            return null;
        }

        public static ElementId Lookup(Document document, FabricationServiceButton button, int condition)
        {
            FabricationPartType partType = document.Elements.OfType<FabricationPartType>()
                .FirstOrDefault(x => button.ContainsFabricationPartType(x) && x.Condition == condition);
            return partType == null ? ElementId.InvalidElementId : partType.Id;
        }

        /// <summary>
        /// Makes the part type in the open transaction.
        /// </summary>
        public static FabricationPartType Create(Document document, FabricationServiceButton button, int condition)
        {
            FabricationPartType partType = new FabricationPartType(button, condition);
            document.Modify(() => document.RemoveElement(partType));
            document.AddElement(partType);
            return partType;
        }
    }
}

namespace Autodesk.Revit.DB.Fabrication
{
    /// <summary>
    /// A size of the parts being swapped out (its service, shape and size) and the size it maps to.
    /// </summary>
    public class FabricationPartSizeMap : IDisposable
    {
        public FabricationPartSizeMap(string sizeString, double widthDiameter, double depth, bool isProductList, ConnectorProfileType profileType, int serviceId)
        {
            SizeString = sizeString;
            WidthDiameter = widthDiameter;
            Depth = depth;
            IsProductList = isProductList;
            ProfileType = profileType;
            ServiceId = serviceId;
        }

        public string SizeString { get; set; }
        public double WidthDiameter { get; set; }
        public double Depth { get; set; }
        public bool IsProductList { get; set; }
        public ConnectorProfileType ProfileType { get; set; }
        public int ServiceId { get; set; }

        public double MappedWidthDiameter { get; set; }
        public double MappedDepth { get; set; }
        public bool IsMappedProductList { get; set; }
        public ConnectorProfileType MappedProfileType { get; set; }
        public int MappedServiceId { get; set; }

        /// <summary>
        /// This releases nothing in the stub, whereas in Revit Dispose releases the resources the
        /// map holds.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
