// Stand-in for the host's fabrication UI calls (Autodesk.Revit.UI.UIFabricationUtils): each call
// is answered from, or recorded on, the document's state (FabricationRequests), so a run shows
// what the add-in asked of the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// A part the add-in asked the host to place.
    /// </summary>
    public class PlacedFabricationPart
    {
        public int ServiceId;
        public int GroupIndex;
        public int ButtonIndex;
        public int ConditionIndex;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "service {0}, group {1}, button {2}, condition {3}", ServiceId, GroupIndex, ButtonIndex, ConditionIndex);
        }
    }

    /// <summary>
    /// What the add-in asked of the host for one document.
    /// </summary>
    public class FabricationRequests
    {
        public List<PlacedFabricationPart> PlacedParts { get; } = new List<PlacedFabricationPart>();
        /// <summary>Multi-point routes started, as "service,group".</summary>
        public List<string> Routes { get; } = new List<string>();
        public int RouteRestarts { get; internal set; }
        public bool CanMultiPointRoute { get; internal set; }
        public int CurrentServiceId { get; internal set; } = -1;
        public int CurrentGroupIndex { get; internal set; } = -1;

        public List<int> RouteFillAddedPartTypes { get; } = new List<int>();
        public List<int> RouteFillRemovedPartTypes { get; } = new List<int>();
        public int RouteFillHighlightedPartType { get; internal set; } = -1;

        /// <summary>Hover values in the order they came, e.g. "service 3" or "size 3 Round 0.5 0".</summary>
        public List<string> Hovers { get; } = new List<string>();

        public int SwapOutServiceId { get; internal set; } = -1;
        public int SwapOutGroupIndex { get; internal set; } = -1;
        public IDictionary<ElementId, ElementId> SwapOutPartTypeMappings { get; internal set; }
        public ISet<FabricationPartSizeMap> SwapOutSizeMappings { get; internal set; }
        public bool CanFinishChangeService { get; internal set; } = true;
        public int DatabaseRebuilds { get; internal set; }
    }

    public static class UIFabricationUtils
    {
        private static Color s_planColor = new Color(255, 0, 0);
        private static Color s_towardsColor = new Color(0, 255, 0);
        private static Color s_awayColor = new Color(0, 0, 255);

        internal static bool JournalReplaying { get; set; }

        /// <summary>
        /// Host side: how the last swap-out mode ended: true finished, false cancelled, null still open.
        /// </summary>
        public static bool? SwapOutFinished { get; private set; }

        /// <summary>
        /// Host side: what the add-in asked of the host for the document.
        /// </summary>
        public static FabricationRequests GetRequests(Document document)
        {
            return document.FabricationRequests;
        }

        public static bool IsJournalReplaying()
        {
            return JournalReplaying;
        }

        /// <summary>
        /// The browser may ask the host in an open project document, with a configuration or
        /// without one (its settings are where one is chosen); family and closed documents are refused.
        /// </summary>
        public static bool IsAllowedToPlacePart(Document document)
        {
            return document.IsValidObject && !document.IsFamilyDocument;
        }

        public static void PlaceFabricationPart(Document document, FabricationServiceButton button)
        {
            document.FabricationRequests.PlacedParts.Add(new PlacedFabricationPart
            {
                ServiceId = button.ServiceId,
                GroupIndex = button.GroupIndex,
                ButtonIndex = button.ButtonIndex,
                ConditionIndex = button.ConditionIndex,
            });
        }

        public static void RouteFabricationService(Document document, int serviceId, int groupIndex)
        {
            document.FabricationRequests.Routes.Add(serviceId + "," + groupIndex);
        }

        public static void RestartMPR(Document document)
        {
            document.FabricationRequests.RouteRestarts++;
        }

        public static void SetCanMPR(Document document, bool canRoute)
        {
            document.FabricationRequests.CanMultiPointRoute = canRoute;
        }

        public static void SetCurrentServiceInfo(Document document, int serviceId, int groupIndex)
        {
            document.FabricationRequests.CurrentServiceId = serviceId;
            document.FabricationRequests.CurrentGroupIndex = groupIndex;
        }

        /// <summary>
        /// The condition's size range in the display units of the button's kind of size.
        /// </summary>
        public static string GetConditionSizeDescription(Document document, FabricationServiceButton button, int condition, Units units)
        {
            Units displayUnits = units ?? document.GetUnits();
            UnitType unitType = button.GetDomain(condition) == ConnectorDomainType.Piping ? UnitType.UT_PipeSize : UnitType.UT_HVAC_DuctSize;
            return UnitFormatUtils.Format(displayUnits, unitType, button.GetConditionFrom(condition), false, false) + " - "
                + UnitFormatUtils.Format(displayUnits, unitType, button.GetConditionTo(condition), false, false);
        }

        /// <summary>
        /// Each id is -1 when unused; a highlight alone (-1 clears it) comes with no add or remove.
        /// </summary>
        public static void RouteAndFillPartBrowserOnPartTypeChanged(Document document, int addId, int removeId, int highlightId)
        {
            FabricationRequests requests = document.FabricationRequests;
            if (addId >= 0)
            {
                requests.RouteFillAddedPartTypes.Add(addId);
            }
            if (removeId >= 0)
            {
                requests.RouteFillRemovedPartTypes.Add(removeId);
            }
            if (addId < 0 && removeId < 0)
            {
                requests.RouteFillHighlightedPartType = highlightId;
            }
        }

        public static void RouteAndFillPartBrowserOnMouseLeave(Document document)
        {
            document.FabricationRequests.RouteFillHighlightedPartType = -1;
        }

        public static void SetServiceSwapOutSizesForMouseOver(Document document, int serviceId, ConnectorProfileType shape, double width, double height)
        {
            document.FabricationRequests.Hovers.Add(string.Format(CultureInfo.InvariantCulture, "size {0} {1} {2} {3}", serviceId, shape, width, height));
        }

        public static void SetServiceSwapOutShapeForMouseOver(Document document, int serviceId, ConnectorProfileType shape)
        {
            document.FabricationRequests.Hovers.Add(string.Format(CultureInfo.InvariantCulture, "shape {0} {1}", serviceId, shape));
        }

        public static void SetServiceSwapOutServiceIdForMouseOver(Document document, int serviceId)
        {
            document.FabricationRequests.Hovers.Add(string.Format(CultureInfo.InvariantCulture, "service {0}", serviceId));
        }

        public static void ServiceSwapOutPartTypeMouseOver(Document document, int partTypeId)
        {
            document.FabricationRequests.Hovers.Add(string.Format(CultureInfo.InvariantCulture, "part type {0}", partTypeId));
        }

        public static void SetServiceForSwapOut(Document document, int serviceId)
        {
            document.FabricationRequests.SwapOutServiceId = serviceId;
        }

        public static void SetServiceGroupForSwapOut(Document document, int groupIndex)
        {
            document.FabricationRequests.SwapOutGroupIndex = groupIndex;
        }

        public static void SetServiceSwapOutPartTypeMappings(Document document, IDictionary<ElementId, ElementId> mappings)
        {
            document.FabricationRequests.SwapOutPartTypeMappings = new Dictionary<ElementId, ElementId>(mappings);
        }

        public static void SetServiceSwapOutSizeMappings(Document document, ISet<FabricationPartSizeMap> mappings)
        {
            document.FabricationRequests.SwapOutSizeMappings = mappings;
        }

        public static void SetCanFinishChangeService(Document document, bool canFinish)
        {
            document.FabricationRequests.CanFinishChangeService = canFinish;
        }

        public static void FinishSwapOutMode()
        {
            SwapOutFinished = true;
        }

        public static void CancelSwapOutMode()
        {
            SwapOutFinished = false;
        }

        public static bool IsFabConfigConnectedToSource(Document document)
        {
            FabricationConfiguration configuration = FabricationConfiguration.GetFabricationConfiguration(document);
            return configuration != null && FabricationConfigurationInfo.FindSourceFabricationConfiguration(configuration.GetFabricationConfigurationInfo()) != null;
        }

        public static void RebuildLoadedDatabase(Document document)
        {
            document.FabricationRequests.DatabaseRebuilds++;
        }

        public static Color GetOpenConnectorIndicatorPlanColor()
        {
            return s_planColor;
        }

        public static Color GetOpenConnectorIndicatorTowardsColor()
        {
            return s_towardsColor;
        }

        public static Color GetOpenConnectorIndicatorAwayColor()
        {
            return s_awayColor;
        }

        public static void SetOpenConnectorIndicatorPlanColor(Color color)
        {
            s_planColor = color;
        }

        public static void SetOpenConnectorIndicatorTowardsColor(Color color)
        {
            s_towardsColor = color;
        }

        public static void SetOpenConnectorIndicatorAwayColor(Color color)
        {
            s_awayColor = color;
        }
    }
}
