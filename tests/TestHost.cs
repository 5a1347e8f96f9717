using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FabricationPartBrowser;
using Xunit;

// The add-in keeps process-wide state (GlobalInfo, the event pool), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FabricationPartBrowser.Tests
{
    /// <summary>
    /// The host on the stand-in with the add-in loaded through OnStartup and a view of a project
    /// document activated. Service 1 has a group of straights (a round straight with two
    /// conditions, and an elbow) and a group of fittings.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public const int ServiceId = 1;

        public readonly UIApplication UIApp = new UIApplication();
        public readonly UIControlledApplication Application;
        public readonly FabPartBrowserApplication AddIn = new FabPartBrowserApplication();
        public readonly FabricationConfigurationInfo Info;
        public readonly Document Doc;
        public readonly View View;

        public TestHost()
        {
            FabricationService supply = new FabricationService(ServiceId, "Supply Air");
            int straights = supply.AddGroup("Straights");
            FabricationServiceButton straight = new FabricationServiceButton("Straight") { IsStraight = true, Domain = ConnectorDomainType.Hvac, ProfileType = ConnectorProfileType.Round };
            straight.AddCondition("Small", "Up to 1'", 0.0, 1.0);
            straight.AddCondition("Large", "Over 1'", 1.0, 4.0);
            supply.AddButton(straights, straight);
            supply.AddButton(straights, new FabricationServiceButton("Elbow"));
            supply.AddButton(supply.AddGroup("Fittings"), new FabricationServiceButton("Tee"));
            Info = new FabricationConfigurationInfo("Test Configuration", 1.0, "For tests", new[] { "Shop" }, new[] { supply });
            FabricationConfigurationInfo.Install(Info);

            Doc = NewDocument("Project", false, true);
            Application = new UIControlledApplication(UIApp);
            AddIn.OnStartup(Application);
            View = new View(Doc, "Level 1");
            UIApp.ActivateView(View);
        }

        /// <summary>
        /// A document, with the test configuration and its service loaded when asked.
        /// </summary>
        public Document NewDocument(string title, bool isFamilyDocument, bool loadConfiguration)
        {
            Document doc = new Document(title, isFamilyDocument);
            if (loadConfiguration)
            {
                using (Transaction transaction = new Transaction(doc, "Load"))
                {
                    transaction.Start();
                    Configuration(doc).SetConfiguration(Info, "");
                    Configuration(doc).LoadServices(new[] { ServiceId });
                    transaction.Commit();
                }
            }
            return doc;
        }

        public static FabricationConfiguration Configuration(Document doc)
        {
            return FabricationConfiguration.GetFabricationConfiguration(doc);
        }

        public FabricationService Service
        {
            get { return Configuration(Doc).GetService(ServiceId); }
        }

        public FabricationServiceButton Button(int groupIndex, int buttonIndex)
        {
            return Service.GetButton(groupIndex, buttonIndex);
        }

        public FabricationRequests Requests
        {
            get { return UIFabricationUtils.GetRequests(Doc); }
        }

        public void Dispose()
        {
            AddIn.OnShutdown(Application);
        }
    }
}
