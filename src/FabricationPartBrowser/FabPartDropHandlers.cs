using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Diagnostics;

namespace FabricationPartBrowser
{
    /// <summary>
    /// The drop handler to place the dropped fabrication part type
    /// </summary>
    public class PlaceFabPartTypeDropHandler : IControllableDropHandler, IDropHandler
    {
        /// <summary>
        /// Whether the dropped data can be placed into the document.
        /// </summary>
        public bool CanExecute(UIDocument uiDoc, object data, ElementId dropViewId)
        {
            // Drops are accepted only into the project document the browser currently shows, and
            // only where placing parts is allowed. Family documents and other open documents are
            // refused.
            if (uiDoc == null)
            {
                return false;
            }

            Document document = uiDoc.Document;
            if (document == null)
            {
                return false;
            }

            if (document.IsFamilyDocument)
            {
                return false;
            }

            Document currentDoc = GlobalInfo.CurrentDoc;
            if (currentDoc == null)
            {
                return false;
            }

            // Comparing with GlobalInfo.CurrentDoc rejects drops aimed at any other open document.
            if (!document.Equals(currentDoc))
            {
                return false;
            }

            if (UIFabricationUtils.IsAllowedToPlacePart(currentDoc) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Place the dropped fabrication part type.
        /// </summary>
        public void Execute(UIDocument uiDoc, object data)
        {
            if (uiDoc == null)
            {
                return;
            }

            // The direct cast throws InvalidCastException for data that is not a
            // FabricationServiceButton. Null data falls through to the check below.
            FabricationServiceButton serviceButton = (FabricationServiceButton)data;
            if (serviceButton == null)
            {
                return;
            }

            // Get the service information of the dropped part type 
            int serviceId = serviceButton.ServiceId;
            int groupIndex = serviceButton.GroupIndex;
            int buttonIndex = serviceButton.ButtonIndex;

            // The service id must be positive and the group and button indices non-negative.
            // Anything else shows the debug message and places nothing.
            if (serviceId <= 0 || groupIndex < 0 || buttonIndex < 0)
            {
                Helper.debugWarning(@"Invalid fabrication service button data", true);
                return;
            }

            Document document = uiDoc.Document;

            UIFabricationUtils.PlaceFabricationPart(document, serviceButton);
        }
    }

    #region Other Find Handlers
    /// <summary>
    /// The interpreter to handle the mouse Left Button Up event
    /// </summary>
    public class MouseLeftButtonUpSelectFabPartTypeEventHandler : IExternalEventWorker
    {
        /// <summary>
        /// Fabrication service button (data) for the Loaded entries
        /// </summary>
        public FabricationServiceButton FabServiceButton { get; set; }

        public string GetName()
        {
            return "MouseLeftButtonUpSelectFabPartTypeEventHandler";
        }

        public string GetDescription()
        {
            return "Select fabrication part type with mouse left button up event.";
        }

        /// <summary>
        /// Runs inside the queued external event and places the part into the active UI document.
        /// </summary>
        public void Execute(UIApplication revitApp)
        {
            Debug.WriteLine("--Worker MouseLeftButtonUpSelectFabPartTypeEventHandler begin--");

            // A null button makes the worker do nothing apart from its debug output.
            if (FabServiceButton != null)
            {
                // Get the service information of the selected part type 
                int ServiceId = FabServiceButton.ServiceId;
                int GroupIndex = FabServiceButton.GroupIndex;
                int ButtonIndex = FabServiceButton.ButtonIndex;

                // Same validity rule as the drop handler: positive service id and non-negative
                // group and button indices.
                if (ServiceId <= 0 || GroupIndex < 0 || ButtonIndex < 0)
                {
                    Helper.debugWarning(@"Invalid fabrication service button data", true);
                    return;
                }

                Document document = revitApp.ActiveUIDocument.Document;

                UIFabricationUtils.PlaceFabricationPart(document, FabServiceButton);
            }

            Debug.WriteLine("--Worker MouseLeftButtonUpSelectFabPartTypeEventHandler end--");
        }
    }

    /// <summary>
    /// The interpreter to handle the Enter KeyDown event
    /// </summary>
    public class EnterKeyDownSelectFabPartTypeEventHandler : IExternalEventWorker
    {
        /// <summary>
        /// Fabrication service button (data) for the Loaded entries
        /// </summary>
        public FabricationServiceButton FabServiceButton { get; set; }

        public string GetName()
        {
            return "EnterKeyDownSelectFabPartTypeEventHandler";
        }

        public string GetDescription()
        {
            return "Select fabrication part type with enter KeyDown event.";
        }

        /// <summary>
        /// Validation and placement are the same as in the mouse handler; only the name and
        /// description differ.
        /// </summary>
        public void Execute(UIApplication revitApp)
        {
            Debug.WriteLine("--Worker EnterKeyDownSelectFabPartTypeEventHandler begin--");

            if (FabServiceButton != null)
            {
                // Get the service information of the selected part type 
                int ServiceId = FabServiceButton.ServiceId;
                int GroupIndex = FabServiceButton.GroupIndex;
                int ButtonIndex = FabServiceButton.ButtonIndex;

                if (ServiceId <= 0 || GroupIndex < 0 || ButtonIndex < 0)
                {
                    Helper.debugWarning(@"Invalid fabrication service button data", true);
                    return;
                }

                Document document = revitApp.ActiveUIDocument.Document;

                UIFabricationUtils.PlaceFabricationPart(document, FabServiceButton);
            }

            Debug.WriteLine("--Worker EnterKeyDownSelectFabPartTypeEventHandler end--");
        }
    }

    /// <summary>
    /// The interpreter to handle the service button condition changed event
    /// </summary>
    public class ServiceButtonConditionChangedEventHandler : IExternalEventWorker
    {
        /// <summary>
        /// Fabrication service button (data) for the Loaded entries
        /// </summary>
        public FabricationServiceButton FabServiceButton { get; set; }

        public string GetName()
        {
            return "ServiceButtonConditionChangedEventHandler";
        }

        public string GetDescription()
        {
            return "Select fabrication service button condition event.";
        }

        public void Execute(UIApplication revitApp)
        {
            Debug.WriteLine("--Worker ServiceButtonConditionChangedEventHandler begin--");

            // A null button makes the worker do nothing apart from its debug output.
            if (FabServiceButton != null)
            {
                // Get the service information of the selected part type 
                int ServiceId = FabServiceButton.ServiceId;
                int GroupIndex = FabServiceButton.GroupIndex;
                int ButtonIndex = FabServiceButton.ButtonIndex;

                if (ServiceId <= 0 || GroupIndex < 0 || ButtonIndex < 0)
                {
                    Helper.debugWarning(@"Invalid fabrication service button data", true);
                    return;
                }

                Document document = revitApp.ActiveUIDocument.Document;

                // After placing, ConditionIndex is set to -1 on the same button object, so a later
                // use of that button starts without a chosen condition.
                UIFabricationUtils.PlaceFabricationPart(document, FabServiceButton);

                // reset 
                FabServiceButton.ConditionIndex = -1;
            }

            Debug.WriteLine("--Worker ServiceButtonConditionChangedEventHandler end--");
        }
    }
    #endregion
}
