using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Windows.Controls;

namespace FabricationPartBrowser
{
    /// <summary>
    /// The FabPartBrowerPane organizes the browser page and the Revit dockable pane.
    /// </summary>
    public class FabPartBrowerPane
    {
        /// <summary>
        /// This fixed GUID is the only key every GetDockablePane lookup below uses, so it must stay
        /// unchanged.
        /// </summary>
        private static Autodesk.Revit.UI.DockablePaneId m_PaneId =
                                new Autodesk.Revit.UI.DockablePaneId(new Guid("D93B70B5-D3E5-400D-998E-012777D9325A"));

        /// <summary>
        /// the Revit dockable pane ID. 
        /// </summary>
        public static Autodesk.Revit.UI.DockablePaneId PaneId
        {
            get { return m_PaneId; }
        }

        /// <summary>
        /// Return the dock-able pane ID.
        /// </summary> 
        public Autodesk.Revit.UI.DockablePaneId GetPaneId()
        {
            return m_PaneId;
        }

        // Member variables

        private FabPartBrowserPage m_Page = null;
        /// <summary>
        /// Starts as Dismiss. DismissEditor later switches this same object between Dismiss and
        /// KeepAlive, and GetEditorInteraction returns it directly.
        /// </summary>
        private Autodesk.Revit.UI.EditorInteraction m_EditorInteraction = new Autodesk.Revit.UI.EditorInteraction(Autodesk.Revit.UI.EditorInteractionType.Dismiss);


        /// <summary>
        /// Return the fabrication part browser.
        /// </summary>
        public FabPartBrowserPage BrowserPage
        {
            get
            {
                // The page exists only after BrowserPage is first read. Until then m_Page is null
                // and every forwarding method below does nothing.
                if (m_Page == null)
                {
                    m_Page = new FabPartBrowserPage();
                }
                return m_Page;
            }
        }

        /// <summary>
        /// Return the Revit page object.
        /// </summary>
        public Page GetPage()
        {
            return BrowserPage;
        }

        /// <summary>
        /// Return the Revit editor interaction object token.
        /// </summary>
        public Autodesk.Revit.UI.EditorInteraction GetEditorInteraction()
        {
            return m_EditorInteraction;
        }

        /// <summary>
        /// Whether Revit shows this dock-able pane.
        /// </summary>
        public bool IsPaneShown(UIApplication uiApp)
        {
            Autodesk.Revit.UI.DockablePane DockablePane = uiApp.GetDockablePane(m_PaneId);
            return DockablePane.IsShown();
        }

        /// <summary>
        /// Show Revit dock-able pane.
        /// </summary>
        public void Show(UIApplication uiApp)
        {
            Autodesk.Revit.UI.DockablePane DockablePane = uiApp.GetDockablePane(m_PaneId);
            if (DockablePane != null)
            {
                DockablePane.Show();
            }
        }

        /// <summary>
        /// Hide Revit dock-able pane.
        /// </summary>
        public void Hide(UIApplication uiApp)
        {
            Autodesk.Revit.UI.DockablePane DockablePane = uiApp.GetDockablePane(m_PaneId);
            if (DockablePane != null)
            {
                DockablePane.Hide();
            }
        }

        /// <summary>
        /// Return the title string.
        /// </summary>
        public string GetTitle()
        {
            return Properties.Resources.StringFabPartBrowserTitle;
        }


        /// <summary>
        /// On View activated
        /// </summary>
        /// <param name="view"></param>
        public void OnViewActivated(View view)
        {
            // The page is re-initialised for the document of each activated view, so switching
            // documents switches the browser content.
            Document doc = view.Document;
            if (m_Page != null)
            {
                m_Page.InitPage(doc);
            }
        }

        /// <summary>
        /// on Pane visibility changed
        /// </summary>
        public void OnDockableFrameVisibilityChanged(Document doc, bool forceUpdate)
        {
            if (m_Page != null)
            {
                // forceUpdate is passed straight to the page.
                m_Page.UpdatePage(doc, forceUpdate);
            }
        }

        /// <summary>
        /// Update the Part Browser, when the fabrication part configuration changed.
        /// </summary>
        /// <param name="doc"></param>
        public void OnFabricationConfigurationChanged(Document doc)
        {
            if (m_Page != null)
            {
                // Re-initialises the page the same way view activation does, so it picks up the
                // changed configuration.
                m_Page.InitPage(doc);
            }
        }

        /// <summary>
        /// On this pane focus activated.
        /// </summary>
        public void OnFocusActivated()
        {

        }

        /// <summary>
        /// Enable fabrication part browser page.
        /// </summary>
        public void EnableBrowserPage(bool enable)
        {
            if (m_Page != null)
            {
                // Does nothing when the page has not been created yet.
                m_Page.EnablePage(enable);
            }
        }

        /// <summary>
        /// To show service of the selection part type
        /// </summary>
        /// <param name="serviceId">Service Id</param>
        /// <param name="partTypeId">Id of the selected part type</param>
        public void OnFabricationPartSelectedShowService(int serviceId, ElementId partTypeId)
        {
            if (m_Page != null)
            {
                // serviceId and partTypeId are passed to the page unchanged.
                m_Page.ShowService(serviceId, partTypeId);
            }
        }

        #region Routing Functions

        /// <summary>
        /// Show route and fill Panel
        /// </summary>
        /// <param name="doc">Revit Active Document</param>
        /// <param name="args">Service Changed Event Argument</param>
        public void ShowRouteAndFillPane(Document doc, Autodesk.Revit.UI.Events.FabricationPartBrowserChangedEventArgs args)
        {
            if (m_Page != null)
            {
                // The routing and swap-out methods below only forward to the page and do nothing
                // before it exists.
                m_Page.ShowRouteAndFillPane(doc, args);
            }
        }

        /// <summary>
        /// Show Service Swapout Panel
        /// </summary>
        public void ShowServiceSwapOutPane(Document doc, Autodesk.Revit.UI.Events.FabricationPartBrowserChangedEventArgs args)
        {
            if (m_Page != null)
            {
                m_Page.ShowServiceSwapOutPane(doc, args);
            }
        }

        /// <summary>
        /// Show Size Swapout Panel
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="args"></param>
        public void ShowSizeSwapOutPane(Document doc, Autodesk.Revit.UI.Events.FabricationPartBrowserChangedEventArgs args)
        {
            if (m_Page != null)
            {
                m_Page.ShowSizeSwapOutPane(doc, args);
            }
        }

        /// <summary>
        /// Add Connected Parts to Part Swapout ListView
        /// </summary>
        /// <param name="args"></param>
        public void AddPartsToListView(Autodesk.Revit.UI.Events.FabricationPartBrowserChangedEventArgs args)
        {
            if (m_Page != null)
            {
                m_Page.AddPartsToListView(args);
            }
        }

        /// <summary>
        /// Update Connected Parts in Part Swapout ListView
        /// </summary>
        /// <param name="args"></param>
        public void UpdatePartsInListView(Autodesk.Revit.UI.Events.FabricationPartBrowserChangedEventArgs args)
        {
            if (m_Page != null)
            {
                m_Page.UpdatePartsInListView(args);
            }
        }

        /// <summary>
        /// Close Route And Fill Panel
        /// </summary>
        public void CloseRouteAndFillPane()
        {
            if (m_Page != null)
            {
                m_Page.CloseRouteAndFillPane();
            }
        }

        /// <summary>
        /// Close Service Swapout Panel
        /// </summary>
        public void CloseServiceSwapOutPane()
        {
            if (m_Page != null)
            {
                m_Page.CloseServiceSwapOutPane();
            }
        }

        /// <summary>
        /// Close Size Swapout Panel
        /// </summary>
        public void CloseSizeSwapOutPane()
        {
            if (m_Page != null)
            {
                m_Page.CloseSizeSwapOutPane();
            }
        }

        #endregion

        public void SetMultiPointRouting(bool isRouting)
        {
            // Unlike the other methods, m_Page is not checked for null here, so BrowserPage must
            // have created the page first. While routing, the editor interaction is kept alive,
            // and it is dismissed again when routing stops.
            m_Page.SetMultiPointRouting(isRouting);
            DismissEditor(!isRouting);
        }

        public void DismissEditor(bool bDismiss)
        { 
            // True selects Dismiss and false selects KeepAlive. The change applies to the object
            // already handed out by GetEditorInteraction.
            if (bDismiss)
            {
                m_EditorInteraction.InteractionType = Autodesk.Revit.UI.EditorInteractionType.Dismiss;
            }
            else
            {
                m_EditorInteraction.InteractionType = Autodesk.Revit.UI.EditorInteractionType.KeepAlive;
            }
        }
    }
}
