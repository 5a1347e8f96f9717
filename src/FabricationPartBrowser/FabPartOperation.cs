/*
 * Static entry points that the part browser's WPF handlers call to turn user actions into Revit
 * work. The service-button actions read GlobalInfo.CurrentDoc and return when there is no document
 * or when take-off or part placement is not allowed. Otherwise they build a handler object, give
 * it its input, and pass it to FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent,
 * leaving the work itself to that handler. A drop instead goes through UIApplication.DoDragDrop,
 * and the route-and-fill and swap-out calls go straight to UIFabricationUtils. The hover calls
 * share one MouseOverInfo, which skips a repeated hover over the same item.
 */
using System.Windows;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB;

namespace FabricationPartBrowser
{
    /// <summary>
    /// This class defines the static methods to raise events. Source of event may be from 
    /// Revit DirectMLUInterface or External App. The XAML event source needs to redirect to 
    /// these event handlers and repsond there.
    /// </summary>
    public class FabPartOperation
    {
        /// <summary>
        /// Shared by all hover methods and records only the last hover of any kind. Going from a
        /// shape to a service and back to the same shape therefore counts as a change every time.
        /// </summary>
        static MouseOverInfo m_mouseOverInfo = new MouseOverInfo();

        /// <summary>
        /// Catching an event that the enter key has been pressed while focus is on the service button.
        /// </summary>
        /// <param name="serviceButton"></param>
        public static void OnButtonCodeEnterKeyDown(FabricationServiceButton serviceButton)
        {
            // With no open document there is nothing to place into, so the key press is ignored.
            Document doc = GlobalInfo.CurrentDoc;
            if(null == doc)
            {
                return;
            }

            // Both gates must pass: take-off must be enabled globally and part placement allowed
            // in this document.
            if(!Fabrication.ServiceButton.CanTakeoff || !UIFabricationUtils.IsAllowedToPlacePart(doc))
            {
                return;
            }

            // The handler carries the pressed button, and the selection work is left to the
            // handler once the manager raises it.
            EnterKeyDownSelectFabPartTypeEventHandler handler = new EnterKeyDownSelectFabPartTypeEventHandler();
            handler.FabServiceButton = serviceButton;
            FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(handler);
        }

        /// <summary>
        /// Uses the same gates as the Enter key path and differs only in the handler type it
        /// raises.
        /// </summary>
        public static void OnButtonCodeMouseLeftButtonUp(FabricationServiceButton serviceButton)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            if (!Fabrication.ServiceButton.CanTakeoff || !UIFabricationUtils.IsAllowedToPlacePart(doc))
            {
                return;
            }

            MouseLeftButtonUpSelectFabPartTypeEventHandler handler = new MouseLeftButtonUpSelectFabPartTypeEventHandler();
            handler.FabServiceButton = serviceButton;
            FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(handler);
        }

        /// <summary>
        /// A condition change on a button is gated like a button press and handed to its own
        /// handler with the same button.
        /// </summary>
        public static void OnButtonCodeConditionChanged(FabricationServiceButton serviceButton)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            if (!Fabrication.ServiceButton.CanTakeoff || !UIFabricationUtils.IsAllowedToPlacePart(doc))
            {
                return;
            }

            ServiceButtonConditionChangedEventHandler handler = new ServiceButtonConditionChangedEventHandler();
            handler.FabServiceButton = serviceButton;
            FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(handler);
        }
        /// <summary>
        /// Catching an event that ListBoxItem has selection changed
        /// </summary>
        /// <param name="serviceButton"></param>
        public static void OnButtonCodeSelectionChanged(FabricationServiceButton serviceButton)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            if (!Fabrication.ServiceButton.CanTakeoff || !UIFabricationUtils.IsAllowedToPlacePart(doc))
            {
                return;
            }

            // Selection changes reuse the Enter key gates, and only the handler type differs.
            SelectFabPartTypeEventHandler handler = new SelectFabPartTypeEventHandler();
            handler.FabServiceButton = serviceButton;
            FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(handler);

        }

        /// <summary>
        /// Catching an event that part type is dropped to canvas
        /// </summary>
        /// <param name="serviceButton"></param>
        public static void OnDropFabPartToCanvas(FabricationServiceButton serviceButton)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            if (!Fabrication.ServiceButton.CanTakeoff || !UIFabricationUtils.IsAllowedToPlacePart(doc))
            {
                return;
            }

            // The service button itself is the drag data, and PlaceFabPartTypeDropHandler deals
            // with the drop. Nothing goes through the event manager here.
            PlaceFabPartTypeDropHandler dropHandler = new PlaceFabPartTypeDropHandler();
            UIApplication.DoDragDrop(serviceButton, dropHandler);
        }

        /// <summary>
        /// Has no document or take-off check, unlike the service-button methods, and passes the
        /// group on as given.
        /// </summary>
        public static void OnButtonMultiPointRoute(Fabrication.ServiceGroup group)
        {
            MultiPointRouteEventHandler handler = new MultiPointRouteEventHandler();
            handler.RouteServiceGroup = group;
            FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(handler);
        }

        public static void RestartMultiPointRoute()
        {
            UIFabricationUtils.RestartMPR(GlobalInfo.CurrentDoc);
        }

        public static void OnButtonSettingsCLick()
        {
            // Settings only need take-off enabled, and no document is read here.
            if (!Fabrication.ServiceButton.CanTakeoff)
            {
                return;
            }

            OpenFabPartSettingsEventHandler handler = new OpenFabPartSettingsEventHandler();
            FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(handler);
        }

        /// <summary>
        /// Changing Part type to be used in computation
        /// </summary>
        /// <param name="typeId"></param>
        public static void OnRouteFillTickPartType(int typeId)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null != doc)
            {
                // RouteAndFillPartBrowserOnPartTypeChanged takes an add id, a remove id and a
                // highlight id, with -1 in each unused slot. Ticking type 42 sends (42, -1, -1).
                int addId = typeId;
                int removeId = -1;
                int highlightId = -1;

                UIFabricationUtils.RouteAndFillPartBrowserOnPartTypeChanged(doc, addId, removeId, highlightId);
            }
        }


        /// <summary>
        /// Changing Part type to be used in computation
        /// </summary>
        /// <param name="typeId"></param>
        public static void OnRouteFillUntickPartType(int typeId)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null != doc)
            {
                int addId = -1;
                // Unticking type 42 sends (-1, 42, -1).
                int removeId = typeId;
                int highlightId = -1;

                UIFabricationUtils.RouteAndFillPartBrowserOnPartTypeChanged(doc, addId, removeId, highlightId);
            }
        }
        /// <summary>
        /// Update Selection for a part type in route control
        /// </summary>
        /// <param name="typeId"></param>
        public static void OnRouteFillPartTypeSelectionChanged(int typeId)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null != doc)
            {
                int addId = -1;
                int removeId = -1;
                // Highlight only. The route-and-fill list passes -1 on mouse leave, which sends
                // (-1, -1, -1) and clears the highlight.
                int highlightId = typeId;

                UIFabricationUtils.RouteAndFillPartBrowserOnPartTypeChanged(doc, addId, removeId, highlightId);
            }
        }

        /// <summary>
        /// Mouse over for a hovering element of service, shape, size part type
        /// </summary>
        /// <param name="swapOut"></param>
        public static void OnSizeSwapOutMouseOverChanged(FabricationPartBrowser.Modules.SwapOutSizeBase swapOut)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if(null != doc)
            {
                // A null swapOut, meaning the hover was cleared, becomes service -1, an Invalid
                // shape and zero sizes. This still goes through the repeat check, so a repeated
                // clear is sent only once.
                int serviceId = (null != swapOut) ? swapOut.ServiceId : -1;
                ConnectorProfileType shape
                    = (null != swapOut) ? swapOut.ProfileType : ConnectorProfileType.Invalid;
                double width = (null != swapOut) ? swapOut.WidthOrDiameter : 0.0;
                double height = (null != swapOut) ? swapOut.Depth : 0.0;
                // NeedsUpdate both tests and records the new hover. A true result means the
                // document update below must follow, or the next identical hover will be skipped.
                if(m_mouseOverInfo.NeedsUpdate(serviceId, shape, width, height))
                {
                    UIFabricationUtils.SetServiceSwapOutSizesForMouseOver(doc, serviceId, shape, width, height);
                }
            }
        }

        public static void OnShapeMouseOverChanged(FabricationPartBrowser.Modules.SwapOutShape swapOutShape)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if(null == doc)
            {
                return;
            }

            // Maps a null shape item the same way as the size hover: service -1 and an Invalid
            // shape.
            int serviceId = (null != swapOutShape) ? swapOutShape.ServiceId : -1;
            ConnectorProfileType shape 
                = (null != swapOutShape) ? swapOutShape.ProfileType : ConnectorProfileType.Invalid;

            if(false == m_mouseOverInfo.NeedsUpdate(serviceId, shape))
            {
                return;
            }

            UIFabricationUtils.SetServiceSwapOutShapeForMouseOver(doc, serviceId, shape);
        }

        public static void OnServiceSwapOutServiceMouseOver(int serviceId)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            // Two hovers on the same service in a row send one update. Any hover of another kind
            // in between makes the next one count again.
            if(false == m_mouseOverInfo.NeedsUpdate(serviceId))
            {
                return;
            }

            UIFabricationUtils.SetServiceSwapOutServiceIdForMouseOver(doc, serviceId);
        }

        public static void OnServiceSwapOutPartTypeMouseOver(int partTypeId)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            // Part types are compared by their own PartTypeId, so only the last hover kind and id
            // decide.
            if(false == m_mouseOverInfo.NeedsUpdatePartType(partTypeId))
            {
                return;
            }

            UIFabricationUtils.ServiceSwapOutPartTypeMouseOver(doc, partTypeId);
        }

        public static void OnRouteAndFillMouseLeave()
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null != doc)
            {
                // Leaving the route-and-fill area always calls through, with no repeat check, and
                // does not reset m_mouseOverInfo.
                UIFabricationUtils.RouteAndFillPartBrowserOnMouseLeave(doc);
            }
        }

        /// <summary>
        /// A right-button release on a service button does nothing, since the body is empty.
        /// </summary>
        internal static void OnButtonCodeMouseRightButtonUp(FabricationServiceButton fabServiceButton)
        {

        }

        public static void OnServiceSwapOutServiceChange(int serviceId)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            // Choosing a service is a change rather than a hover, so it bypasses m_mouseOverInfo
            // and reaches the document on every call.
            UIFabricationUtils.SetServiceForSwapOut(doc, serviceId);
        }

        public static void OnServiceSwapOutServiceGroupChange(int groupIndex)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            // The group index is passed on as given, with no range check here.
            UIFabricationUtils.SetServiceGroupForSwapOut(doc, groupIndex);
        }

        public static void OnServiceSwapOutPartTypeMappingsChange(System.Collections.Generic.IDictionary<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.ElementId> mappings)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            // The part type map, keyed by ElementId, goes straight to UIFabricationUtils for the
            // current document.
            UIFabricationUtils.SetServiceSwapOutPartTypeMappings(doc, mappings);
        }

        public static void OnServiceSwapOutSizeMappingsChange(System.Collections.Generic.ISet<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap> mappings)
        {
            Document doc = GlobalInfo.CurrentDoc;
            if (null == doc)
            {
                return;
            }

            // The set of size maps is passed on unchanged, like the part type map above.
            UIFabricationUtils.SetServiceSwapOutSizeMappings(doc, mappings);
        }
    }
}
