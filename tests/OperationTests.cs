/*
 * Drives the entry points the pane's controls call and checks what reaches the host through the
 * FabricationRequests of the document. Pressing Enter raises a handler through
 * FabPartBrowserExternalEventHandlerManager, and the part is placed only when UIApp.Idle runs it.
 * A drag registers the button with PlaceFabPartTypeDropHandler, and DropOnView decides whether to
 * place it. Route-and-fill, swap-out, hover and routing calls on FabPartOperation reach the
 * requests straight away. Each test starts a fresh TestHost, whose service has a straights group
 * holding a straight and an elbow and a fittings group holding a tee.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.UI;
using Xunit;

namespace FabricationPartBrowser.Tests
{
    /// <summary>
    /// The entry points the pane's controls call, from the control to what the host is asked.
    /// </summary>
    public class OperationTests
    {
        /// <summary>
        /// The request FabPartOperation.OnButtonCodeEnterKeyDown raises once takeoff is allowed; its
        /// takeoff check reads a WPF type and so cannot run here.
        /// </summary>
        private static bool PressEnter(FabricationServiceButton button)
        {
            // The handler carries only the button; which document it places into is settled when
            // the idle step runs it.
            EnterKeyDownSelectFabPartTypeEventHandler handler = new EnterKeyDownSelectFabPartTypeEventHandler();
            handler.FabServiceButton = button;
            // The tests expect true here whenever the handler was accepted for the idle step.
            return FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(handler);
        }

        [Fact]
        public void EnterKeyPlacesTheButtonsPartInTheHostsIdleStepAndAFailedPlacementReachesTheHost()
        {
            using (TestHost host = new TestHost())
            {
                // Nothing is placed at this point, since placement waits for the idle step.
                Assert.True(PressEnter(host.Button(0, 1)));
                Assert.Empty(host.Requests.PlacedParts);

                // The idle step runs the queued handler, which places group 0, button 1, the
                // elbow.
                host.UIApp.Idle();

                PlacedFabricationPart part = Assert.Single(host.Requests.PlacedParts);
                Assert.Equal(TestHost.ServiceId, part.ServiceId);
                Assert.Equal(0, part.GroupIndex);
                Assert.Equal(1, part.ButtonIndex);

                // A button disposed, as the browser does when it rebuilds its lists, before the
                // idle step placed its part.
                FabricationServiceButton disposed = host.Button(0, 0);
                // The handler is accepted while the button is still alive, and the button is
                // disposed only afterwards.
                Assert.True(PressEnter(disposed));
                disposed.Dispose();
                // AddInExceptions is shared by every test, so it is cleared here so that the count
                // below belongs only to this idle step.
                UIApplication.AddInExceptions.Clear();
                host.UIApp.Idle();
                // The failed placement reaches the host as one recorded add-in exception instead
                // of escaping Idle, and the list of placed parts keeps only the elbow.
                Assert.Single(UIApplication.AddInExceptions);
                Assert.Single(host.Requests.PlacedParts);
            }
        }

        [Fact]
        public void DroppingAButtonOnTheCanvasPlacesItsPart()
        {
            using (TestHost host = new TestHost())
            {
                // Group 1, button 0 is the tee; the drag only registers it, and the drop below
                // does the placing.
                UIApplication.DoDragDrop(host.Button(1, 0), new PlaceFabPartTypeDropHandler());

                // DropOnView returns true when the handler placed the part.
                Assert.True(host.UIApp.DropOnView(host.View));
                PlacedFabricationPart part = Assert.Single(host.Requests.PlacedParts);
                // The three values are compared as one array so a mismatch shows them side by
                // side.
                Assert.Equal(new[] { TestHost.ServiceId, 1, 0 }, new[] { part.ServiceId, part.GroupIndex, part.ButtonIndex });
            }
        }

        [Fact]
        public void TheDropHandlerRefusesFamilyDocumentsOtherDocumentsAndDocumentsWherePlacingIsNotAllowed()
        {
            using (TestHost host = new TestHost())
            {
                // The other document has the configuration loaded, so its refusal comes from it
                // not being the current document.
                Document other = host.NewDocument("Other", false, true);
                UIApplication.DoDragDrop(host.Button(0, 0), new PlaceFabPartTypeDropHandler());
                Assert.False(host.UIApp.DropOnView(new View(other, "Other view")));
                Assert.Empty(UIFabricationUtils.GetRequests(other).PlacedParts);

                // The family document is the browser's own here, so the drop is refused for its kind first.
                View familyView = new View(host.NewDocument("Family", true, false), "Family view");
                // Activating the family view makes the family document current before the drop.
                host.UIApp.ActivateView(familyView);
                UIApplication.DoDragDrop(host.Button(0, 0), new PlaceFabPartTypeDropHandler());
                Assert.False(host.UIApp.DropOnView(familyView));

                // A closed project document left current is one where placing is not allowed.
                host.UIApp.ActivateView(host.View);
                // The project view stays active after its document closes, leaving a current
                // document where placing is not allowed.
                host.UIApp.CloseDocument(host.Doc);
                UIApplication.DoDragDrop(host.Button(0, 0), new PlaceFabPartTypeDropHandler());
                Assert.False(host.UIApp.DropOnView(host.View));
                // None of the three refused drops placed anything in the project document.
                Assert.Empty(host.Requests.PlacedParts);
            }
        }

        [Fact]
        public void RouteAndFillTickUntickAndHoverReachTheHostAsAddRemoveAndHighlight()
        {
            using (TestHost host = new TestHost())
            {
                // The three ids differ so each list shows which call reached it.
                FabPartOperation.OnRouteFillTickPartType(41);
                FabPartOperation.OnRouteFillUntickPartType(42);
                FabPartOperation.OnRouteFillPartTypeSelectionChanged(43);

                Assert.Equal(new[] { 41 }, host.Requests.RouteFillAddedPartTypes);
                Assert.Equal(new[] { 42 }, host.Requests.RouteFillRemovedPartTypes);
                Assert.Equal(43, host.Requests.RouteFillHighlightedPartType);

                // Leaving the route-and-fill list resets the highlight to -1, meaning no part type
                // is highlighted.
                FabPartOperation.OnRouteAndFillMouseLeave();
                Assert.Equal(-1, host.Requests.RouteFillHighlightedPartType);
            }
        }

        [Fact]
        public void ServiceSwapOutChoicesReachTheHost()
        {
            using (TestHost host = new TestHost())
            {
                // The service and group choices reach the host as plain values.
                FabPartOperation.OnServiceSwapOutServiceChange(TestHost.ServiceId);
                FabPartOperation.OnServiceSwapOutServiceGroupChange(1);
                // A single mapping from fitting 7 to fitting 8 is enough to check that keys and
                // values arrive in the right order.
                Dictionary<ElementId, ElementId> fittings = new Dictionary<ElementId, ElementId> { { new ElementId(7), new ElementId(8) } };
                FabPartOperation.OnServiceSwapOutPartTypeMappingsChange(fittings);
                HashSet<FabricationPartSizeMap> sizes = new HashSet<FabricationPartSizeMap> { new FabricationPartSizeMap("6\"", 0.5, 0.0, false, ConnectorProfileType.Round, TestHost.ServiceId) };
                FabPartOperation.OnServiceSwapOutSizeMappingsChange(sizes);

                Assert.Equal(TestHost.ServiceId, host.Requests.SwapOutServiceId);
                Assert.Equal(1, host.Requests.SwapOutGroupIndex);
                Assert.Equal(new ElementId(8), host.Requests.SwapOutPartTypeMappings[new ElementId(7)]);
                // The host receives the same set object that the pane passed.
                Assert.Same(sizes, host.Requests.SwapOutSizeMappings);
            }
        }

        [Fact]
        public void AHoverReachesTheHostOnceAndARepeatOfItDoesNot()
        {
            using (TestHost host = new TestHost())
            {
                // The repeated service hover is dropped, but a part type hover with the same id is
                // a different kind of hover and so reaches the host once.
                FabPartOperation.OnServiceSwapOutServiceMouseOver(TestHost.ServiceId);
                FabPartOperation.OnServiceSwapOutServiceMouseOver(TestHost.ServiceId);
                FabPartOperation.OnServiceSwapOutPartTypeMouseOver(TestHost.ServiceId);
                FabPartOperation.OnServiceSwapOutPartTypeMouseOver(TestHost.ServiceId);

                Assert.Equal(new[] { "service 1", "part type 1" }, host.Requests.Hovers);
            }
        }

        [Fact]
        public void TheRoutingToggleRestartsRoutingInTheCurrentDocument()
        {
            using (TestHost host = new TestHost())
            {
                // Each call to RestartMultiPointRoute adds one to RouteRestarts for the current
                // document.
                FabPartOperation.RestartMultiPointRoute();

                Assert.Equal(1, host.Requests.RouteRestarts);
            }
        }
    }
}
