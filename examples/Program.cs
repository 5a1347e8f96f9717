// Plays the host on the stand-in: builds a document with a small fabrication configuration,
// loads the add-in, activates a view, runs the jobs that need no WPF through the entry points the
// pane's controls call, lets the host's idle step run the queued external events, and prints what
// the host recorded. It creates no window or control.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using FabricationPartBrowser;

class Program
{
    static void Main()
    {
        // A configuration with one service: a group of straights and a group of fittings.
        FabricationService supply = new FabricationService(1, "Supply Air");
        int straights = supply.AddGroup("Straights");
        FabricationServiceButton straight = new FabricationServiceButton("Straight") { IsStraight = true, Domain = ConnectorDomainType.Hvac, ProfileType = ConnectorProfileType.Round };
        straight.AddCondition("Small", "Up to 12\"", 0.0, 1.0);
        supply.AddButton(straights, straight);
        int fittings = supply.AddGroup("Fittings");
        supply.AddButton(fittings, new FabricationServiceButton("Elbow") { Domain = ConnectorDomainType.Hvac, ProfileType = ConnectorProfileType.Round });
        FabricationConfigurationInfo info = new FabricationConfigurationInfo("Example Configuration", 1.0, "An example", new[] { "Shop" }, new[] { supply });
        FabricationConfigurationInfo.Install(info);

        Document doc = new Document("Example project", false);
        FabricationConfiguration fabCfg = FabricationConfiguration.GetFabricationConfiguration(doc);
        using (Transaction transaction = new Transaction(doc, "Load the configuration"))
        {
            transaction.Start();
            fabCfg.SetConfiguration(info, "");
            fabCfg.LoadServices(new[] { supply.ServiceId });
            transaction.Commit();
        }

        // The host loads the add-in and the user activates a view.
        UIApplication uiApp = new UIApplication();
        new FabPartBrowserApplication().OnStartup(new UIControlledApplication(uiApp));
        View view = new View(doc, "Level 1");
        uiApp.ActivateView(view);
        FabricationRequests requests = UIFabricationUtils.GetRequests(doc);

        // Enter on the selected button of the list: the request that
        // FabPartOperation.OnButtonCodeEnterKeyDown raises once takeoff is allowed, which reads a
        // WPF type and so cannot run here.
        FabricationServiceButton straightButton = fabCfg.GetService(supply.ServiceId).GetButton(straights, 0);
        EnterKeyDownSelectFabPartTypeEventHandler enterKey = new EnterKeyDownSelectFabPartTypeEventHandler();
        enterKey.FabServiceButton = straightButton;
        FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(enterKey);
        uiApp.Idle();
        Console.WriteLine("Enter key placed: " + requests.PlacedParts[0]);

        // A button dragged onto the canvas: the drag that FabPartOperation.OnDropFabPartToCanvas
        // starts once takeoff is allowed, which reads a WPF type and so cannot run here.
        UIApplication.DoDragDrop(fabCfg.GetService(supply.ServiceId).GetButton(fittings, 0), new PlaceFabPartTypeDropHandler());
        uiApp.DropOnView(view);
        Console.WriteLine("Dropped on the canvas: " + requests.PlacedParts[1]);

        // Route and fill: a part type ticked, then hovered.
        ElementId partTypeId;
        using (Transaction transaction = new Transaction(doc, "Create a part type"))
        {
            transaction.Start();
            partTypeId = FabricationPartType.Create(doc, straightButton, 0).Id;
            transaction.Commit();
        }
        FabPartOperation.OnRouteFillTickPartType(partTypeId.IntegerValue);
        FabPartOperation.OnRouteFillPartTypeSelectionChanged(partTypeId.IntegerValue);
        Console.WriteLine("Route and fill ticked part type " + string.Join(", ", requests.RouteFillAddedPartTypes)
            + ", highlighted " + requests.RouteFillHighlightedPartType);

        // Change service: the service and group chosen, hovered twice.
        FabPartOperation.OnServiceSwapOutServiceChange(supply.ServiceId);
        FabPartOperation.OnServiceSwapOutServiceGroupChange(straights);
        FabPartOperation.OnServiceSwapOutServiceMouseOver(supply.ServiceId);
        FabPartOperation.OnServiceSwapOutServiceMouseOver(supply.ServiceId);
        Console.WriteLine("Swap-out service " + requests.SwapOutServiceId + ", group " + requests.SwapOutGroupIndex
            + ", hovers: " + string.Join("; ", requests.Hovers));
    }
}
