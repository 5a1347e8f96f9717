/*
 * Drives the add-in's external-event handler and its pool through a TestHost. Each test raises
 * requests with a Worker that counts its runs, and calls host.UIApp.Idle() to run the queued
 * workers. It then checks run counts and whether later requests are taken. Which requests the pool
 * accepts depends on the active view's document and on GlobalInfo.CurrentDoc.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace FabricationPartBrowser.Tests
{
    public class EventPoolTests
    {
        /// <summary>
        /// Runs is increased before the throw, so a failing worker still shows one run.
        /// </summary>
        private class Worker : IExternalEventWorker
        {
            public bool Throws;
            public int Runs;

            public string GetName() { return "Worker"; }
            public string GetDescription() { return "Counts its runs."; }

            public void Execute(UIApplication revitApp)
            {
                Runs++;
                if (Throws)
                {
                    throw new InvalidOperationException("The worker failed.");
                }
            }
        }

        [Fact]
        public void AHandlerRefusesAnotherWorkerUntilItsWorkerRanEvenWhenItThrew()
        {
            using (TestHost host = new TestHost())
            {
                FabPartBrowserExternalEventHandler handler = new FabPartBrowserExternalEventHandler();
                Worker failing = new Worker { Throws = true };
                Worker next = new Worker();

                // The first worker is taken. A second is refused while the first is pending, and a
                // fresh handler refuses a null worker.
                Assert.True(handler.RaiseEvent(failing));
                Assert.False(handler.RaiseEvent(next));
                Assert.False(new FabPartBrowserExternalEventHandler().RaiseEvent(null));

                // After Idle the failing worker has run once and InUsing is false again, so its
                // exception does not leave the handler taken.
                host.UIApp.Idle();
                Assert.Equal(1, failing.Runs);
                Assert.False(handler.InUsing);

                Assert.True(handler.RaiseEvent(next));
                host.UIApp.Idle();
                Assert.Equal(1, next.Runs);
                handler.Destroy();
            }
        }

        [Fact]
        public void ThePoolTakesRequestsInAProjectWithoutAConfigurationButNotWithoutACurrentDocumentOrInAFamilyDocument()
        {
            using (TestHost host = new TestHost())
            {
                // Clearing the current document makes the pool refuse a request before any view is
                // active.
                GlobalInfo.CurrentDoc = null;
                Assert.False(FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(new Worker()));

                // The settings dialog is where a project's first configuration is chosen.
                host.UIApp.ActivateView(new View(host.NewDocument("No configuration", false, false), "Level 1"));
                Worker settings = new Worker();
                Assert.True(FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(settings));
                host.UIApp.Idle();
                Assert.Equal(1, settings.Runs);

                // Activating a view of the family document makes the pool refuse requests again.
                host.UIApp.ActivateView(new View(host.NewDocument("Family", true, false), "Family view"));
                Assert.False(FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(new Worker()));
            }
        }

        [Fact]
        public void ThePoolTakesRequestsAgainOnceItsWorkersRan()
        {
            using (TestHost host = new TestHost())
            {
                // Twenty requests are all accepted before any of them runs. Slot 20 stays null
                // until after Idle, to show that the pool takes requests again.
                Worker[] workers = new Worker[21];
                for (int i = 0; i < 20; i++)
                {
                    workers[i] = new Worker();
                    Assert.True(FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(workers[i]));
                }

                host.UIApp.Idle();
                // The range [..20] covers indexes 0 to 19 and leaves out the still-null slot 20.
                Assert.All(workers[..20], w => Assert.Equal(1, w.Runs));

                workers[20] = new Worker();
                Assert.True(FabPartBrowserExternalEventHandlerManager.Instance.RaiseEvent(workers[20]));
                host.UIApp.Idle();
                Assert.Equal(1, workers[20].Runs);
            }
        }
    }
}
