/*
 * Checks that OnStartup registers the dockable pane under FabPartBrowerPane.PaneId with its title
 * and records the UI application and the current document in GlobalInfo.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace FabricationPartBrowser.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupRegistersThePaneAndAViewActivationSwitchesTheBrowsersDocument()
        {
            using (TestHost host = new TestHost())
            {
                DockablePane pane = host.UIApp.GetDockablePane(FabPartBrowerPane.PaneId);
                Assert.Equal("Fabrication Part Browser", pane.Title);
                Assert.Same(host.Doc, GlobalInfo.CurrentDoc);
                Assert.Same(host.UIApp, GlobalInfo.UIApp);

                Document other = host.NewDocument("Other", false, true);
                // Activating a view in another document moves both CurrentDoc and CurrentUIDoc to
                // that document.
                host.UIApp.ActivateView(new View(other, "Level 2"));
                Assert.Same(other, GlobalInfo.CurrentDoc);
                Assert.Same(other, GlobalInfo.CurrentUIDoc.Document);
            }
        }
    }
}
