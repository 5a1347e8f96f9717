/*
 * Connects the host's events to the browser pane. OnStartup makes the pane, registers it as a
 * dockable pane, fills the external event pool and subscribes the static handlers, so it must run
 * before any of them. GlobalInfo holds the shared state: the application, the current UI document
 * and document, and, for each document, the last seen LastModifiedDate of its fabrication
 * configuration plus a changed flag. A configuration change rebuilds the page at once when it is
 * in the current document and the pane is shown; otherwise the document is marked, and the next
 * showing of the pane rebuilds. Idling follows the edit mode, and browser events are dispatched by
 * operation to the pane or the swap-out view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using FabricationPartBrowser.ViewModels;

namespace FabricationPartBrowser
{
    /// <summary>
    /// The external application the host loads. It registers the browser pane and the external
    /// event pool, and passes the host's events on to the pane.
    /// </summary>
    public class FabPartBrowserApplication : IExternalApplication
    {
        /// <summary>
        /// Set once in OnStartup. The handlers other than OnDocumentClosing use it without a null
        /// check.
        /// </summary>
        private static FabPartBrowerPane s_Pane = null;

        /// <summary>
        /// The edit mode last passed to the page, so the page is enabled or disabled only on a change.
        /// </summary>
        private static bool s_IsValidMode = false;

        /// <summary>
        /// Return the browser pane.
        /// </summary>
        public static FabPartBrowerPane getFabPartBrowerPane()
        {
            return s_Pane;
        }

        /// <summary>
        /// Make the host's main window the owner of the window.
        /// </summary>
        public static void SetWindowOwnerAsMainWindow(Window window)
        {
            // Reads GlobalInfo.UIApp, which OnViewActivated sets from the event's sender.
            new WindowInteropHelper(window).Owner = GlobalInfo.UIApp.MainWindowHandle;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            s_Pane = new FabPartBrowerPane();
            // The provider is built on the same instance held in s_Pane, so the pane the host
            // docks and the one the handlers drive are the same object.
            application.RegisterDockablePane(FabPartBrowerPane.PaneId, s_Pane.GetTitle(), new FabPartBrowserPaneProvider(s_Pane));

            // The pool is filled before anything can raise an event.
            FabPartBrowserExternalEventHandlerManager.Instance.RegisterHandlers();
            GlobalInfo.UpdateJournalPlayback();

            application.ViewActivated += OnViewActivated;
            application.DockableFrameVisibilityChanged += OnDockableFrameVisibilityChanged;
            application.ControlledApplication.DocumentChanged += OnDocumentChanged;
            application.ControlledApplication.DocumentClosing += OnDocumentClosing;
            application.Idling += OnIdling;
            application.FabricationPartBrowserChanged += OnFabricationPartBrowserChanged;

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // Counterpart of RegisterHandlers in OnStartup.
            FabPartBrowserExternalEventHandlerManager.Instance.Destroy();
            return Result.Succeeded;
        }

        private static void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // The other handlers read the application, UI document and document that are stored
            // here.
            GlobalInfo.UIApp = sender as UIApplication;
            GlobalInfo.CurrentUIDoc = GlobalInfo.UIApp.ActiveUIDocument;
            GlobalInfo.CurrentDoc = e.Document;

            // The page is built from the configuration as it is now; later changes are compared with this.
            FabricationConfiguration fabCfg = FabricationConfiguration.GetFabricationConfiguration(e.Document);
            // A negative stored date counts as none recorded, so only then is the baseline taken.
            // Later changes are tracked by OnDocumentChanged instead.
            if (null != fabCfg && GlobalInfo.GetFabConfigLastModifiedDate(e.Document) < 0)
            {
                GlobalInfo.SetFabConfigLastModifiedDate(e.Document, fabCfg.LastModifiedDate);
            }

            s_Pane.OnViewActivated(e.CurrentActiveView);
        }

        private static void OnDockableFrameVisibilityChanged(object sender, DockableFrameVisibilityChangedEventArgs e)
        {
            // Only a showing of this add-in's pane matters. Hiding it, or any change to another
            // pane, is ignored.
            if (!FabPartBrowerPane.PaneId.Equals(e.PaneId) || !e.DockableFrameShown)
            {
                return;
            }

            // A configuration changed while the pane was hidden forces the page to be built again.
            Document doc = GlobalInfo.CurrentDoc;
            // For example, the configuration is reloaded while the pane is hidden.
            // OnDocumentChanged then marks the document, so here forceUpdate is true and the page
            // is rebuilt.
            bool forceUpdate = null != doc && GlobalInfo.IsFabConfigChanged(doc);
            s_Pane.OnDockableFrameVisibilityChanged(doc, forceUpdate);
            // The page may be new, so it is told the current mode, which Idling passes only on a change.
            s_Pane.EnableBrowserPage(GlobalInfo.IsValidJournalingMode());
            if (forceUpdate)
            {
                // Cleared only after the rebuild, so the next showing does not rebuild again.
                GlobalInfo.MarkFabConfigChanged(doc, false);
            }
        }

        private static void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            Document doc = e.GetDocument();
            FabricationConfiguration fabCfg = FabricationConfiguration.GetFabricationConfiguration(doc);
            // Family documents have no configuration and return here. Example: the stored date is
            // 3 and the configuration still reads 3, so nothing happens. After a transaction that
            // changes it, the value reads 4 and the code goes on.
            if (null == fabCfg || fabCfg.LastModifiedDate == GlobalInfo.GetFabConfigLastModifiedDate(doc))
            {
                return;
            }

            // Stored before the update, so later DocumentChanged events with no configuration
            // change return early.
            GlobalInfo.SetFabConfigLastModifiedDate(doc, fabCfg.LastModifiedDate);
            if (doc.Equals(GlobalInfo.CurrentDoc) && s_Pane.IsPaneShown(GlobalInfo.UIApp))
            {
                s_Pane.OnFabricationConfigurationChanged(doc);
            }
            else
            {
                // A change in another document, or while the pane is hidden, is deferred.
                // OnDockableFrameVisibilityChanged consumes the mark when the pane is next shown
                // with that document current.
                GlobalInfo.MarkFabConfigChanged(doc, true);
            }
        }

        private static void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            GlobalInfo.closeDocument(e.Document);
        }

        /// <summary>
        /// Entering or leaving an edit mode enables or disables the page.
        /// </summary>
        private static void OnIdling(object sender, IdlingEventArgs e)
        {
            // s_IsValidMode starts false. If the first idle finds a valid mode, the page is
            // enabled then; if the mode is invalid, nothing is passed until it changes.
            bool isValidMode = GlobalInfo.IsValidJournalingMode();
            if (isValidMode != s_IsValidMode)
            {
                s_IsValidMode = isValidMode;
                s_Pane.EnableBrowserPage(isValidMode);
            }
        }

        private static void OnFabricationPartBrowserChanged(object sender, FabricationPartBrowserChangedEventArgs e)
        {
            Document doc = GlobalInfo.CurrentDoc;
            // Operations not listed are ignored. The document passed to the show operations is
            // GlobalInfo's current one, not one taken from the event.
            switch (e.Operation)
            {
                case FabricationPartBrowserOperation.RouteAndFillShow:
                    s_Pane.ShowRouteAndFillPane(doc, e);
                    break;
                case FabricationPartBrowserOperation.RouteAndFillAddParts:
                    s_Pane.AddPartsToListView(e);
                    break;
                case FabricationPartBrowserOperation.RouteAndFillUpdateParts:
                    s_Pane.UpdatePartsInListView(e);
                    break;
                case FabricationPartBrowserOperation.RouteAndFillClose:
                    s_Pane.CloseRouteAndFillPane();
                    break;
                case FabricationPartBrowserOperation.ServiceSwapOutShow:
                    s_Pane.ShowServiceSwapOutPane(doc, e);
                    break;
                case FabricationPartBrowserOperation.ServiceSwapOutUpdatePartTypeMappings:
                    // The mapping updates and the inline fittings tab go to the shared swap-out
                    // view model rather than to the pane.
                    ViewModelStore.Instance.FabPartSwapOutServicesViewModel.UpdateServiceSwapOutPartTypeMappings(e);
                    break;
                case FabricationPartBrowserOperation.ServiceSwapOutUpdateSizeMappings:
                    ViewModelStore.Instance.FabPartSwapOutServicesViewModel.UpdateServiceSwapOutSizeMappings(e);
                    break;
                case FabricationPartBrowserOperation.ServiceSwapOutShowInlineFittings:
                    ViewModelStore.Instance.FabPartSwapOutServicesViewModel.SwitchToInlineFittingsTab();
                    break;
                case FabricationPartBrowserOperation.ServiceSwapOutClose:
                    s_Pane.CloseServiceSwapOutPane();
                    break;
                case FabricationPartBrowserOperation.SizeSwapOutShow:
                    s_Pane.ShowSizeSwapOutPane(doc, e);
                    break;
                case FabricationPartBrowserOperation.SizeSwapOutClose:
                    s_Pane.CloseSizeSwapOutPane();
                    break;
                case FabricationPartBrowserOperation.MultiPointRoutingStarted:
                    s_Pane.SetMultiPointRouting(true);
                    break;
                case FabricationPartBrowserOperation.MultiPointRoutingEnded:
                    s_Pane.SetMultiPointRouting(false);
                    break;
                case FabricationPartBrowserOperation.FabricationPartSelected:
                    // Only the first of the event's part type ids is used. An empty list makes
                    // First throw.
                    s_Pane.OnFabricationPartSelectedShowService(e.ServiceId, e.GetFabricationPartTypeIds().First());
                    break;
            }
        }
    }
}
