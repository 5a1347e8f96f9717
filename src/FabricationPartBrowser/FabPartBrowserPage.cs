/*
 * Hosts the fabrication part browser pane and overlays a route-and-fill pane and two swap-out
 * panes (service and size) on it, switching visibility so that the browser pane is hidden while an
 * overlay shows. Most public calls go to the browser pane control after a null check. Opening a
 * swap-out pane sets the shared FabPartUtility.IsSwapOutMode flag, saves the Reset Exclusions
 * visibility in m_previousResetExclusionsVisibility and shows Finish and Cancel; closing either
 * swap-out pane clears the flag, restores that visibility and hides Finish and Cancel again. The
 * Settings, Routing Exclusions and Reset Exclusions buttons are enabled or shown according to edit
 * mode, multipoint routing, the routing exclusions toggle and swap-out mode.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.UI.Events;
using Fabrication;


namespace FabricationPartBrowser
{
    public partial class FabPartBrowserPage : Page
    {
        /// <summary>
        /// Last non-null Document given to InitPage; EnablePage uses it to test edit mode and skips
        /// that test while it is still null.
        /// </summary>
        private Document m_doc;
        /// <summary>
        /// Reset Exclusions visibility saved when a swap-out pane opens and restored when either
        /// swap-out pane closes; before any save it holds Visible, the default value of the enum.
        /// </summary>
        private Visibility m_previousResetExclusionsVisibility;

        public FabPartBrowserPage()
        {
            InitializeComponent();
            m_doc = null;
        }

        /// <summary>
        /// A null doc keeps the previously stored document, but the browser pane control is still
        /// initialized with the null doc.
        /// </summary>
        public void InitPage(Document doc)
        {
            if (null != doc)
            {
                m_doc = doc;
            }
            if (null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.InitPage(doc);
            }
        }

        /// <summary>
        /// The browser pane is updated on every call; only a forced update also resets the overlay
        /// panes.
        /// </summary>
        public void UpdatePage(Document doc, bool forceUpdate)
        {
            if (null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.UpdatePage(doc, forceUpdate);
            }
            if (forceUpdate)
            {
                // A forced update closes every open overlay pane and shows the part browser again,
                // so no pane keeps showing state built for the previous document. A swap-out pane
                // is closed only while one is open, since closing restores the Reset Exclusions
                // visibility that opening it saved.
                CloseRouteAndFillPane();
                if (FabPartUtility.IsSwapOutMode)
                {
                    CloseServiceSwapOutPane();
                    CloseSizeSwapOutPane();
                }
            }
        }

        public void EnablePage(bool enable)
        {
            if (null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.EnablePage(enable);
            }
            // In edit mode all three toolbar buttons are disabled whatever enable says.
            if (null != m_doc && BrowserUtility.IsInEditMode(m_doc))
            {
                Settings.IsEnabled = false;
                RoutingExclusionsBtn.IsEnabled = false;
                ResetExclusionsBtn.IsEnabled = false;
            }
            else
            {
                //disable settings button if in MP routing mode
                if (FabPartUtility.FabUserControl.IsMultiPointRouting)
                {
                    Settings.IsEnabled = false;
                }
                else 
                {
                    Settings.IsEnabled = enable;
                }
                // Routing Exclusions needs at least one service: with a null or zero-count service
                // list it stays disabled even when enable is true.
                if (null == FabPartUtility.FabUserControl.m_fabServices || 0 == FabPartUtility.FabUserControl.m_fabServices.Count)
                {
                    RoutingExclusionsBtn.IsEnabled = false;
                }
                else
                {
                    RoutingExclusionsBtn.IsEnabled = enable;
                }
                // Reset Exclusions follows enable directly, regardless of the service count.
                ResetExclusionsBtn.IsEnabled = enable;
            }

        }

        public void ShowService(int serviceId, ElementId partTypeId)
        {
            if (null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.ShowService(serviceId, partTypeId);
            }
        }

        public void CleanUp()
        {
            if (null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.CleanUp();
            }
        }

        private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (null == e)
            {
                return;
            }

            // The layout root is sized to the page's new size so the panes fill it.
            LayoutRoot.Width = e.NewSize.Width;
            LayoutRoot.Height = e.NewSize.Height;
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            FabPartOperation.OnButtonSettingsCLick();
        }

        private void RoutingExclusions_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the routing exclusions state; while it is on, Reset Exclusions is
            // shown and Settings is disabled, and turning it off hides Reset Exclusions and sets
            // Settings enabled.
            ServiceButton.IsRouting = !ServiceButton.IsRouting;
            if(ServiceButton.IsRouting)
            {
                ResetExclusionsBtn.Visibility = Visibility.Visible;
                Settings.IsEnabled = false;
            }
            else
            {
                ResetExclusionsBtn.Visibility = Visibility.Hidden;
                Settings.IsEnabled = true;
            }
            // Forces a layout pass right away so the visibility change is applied before the
            // handler returns.
            ResetExclusionsBtn.UpdateLayout();
            FabPartBrowserPaneControl.UpdateLayout();
        }

        public void ShowRouteAndFillPane(Document doc, FabricationPartBrowserChangedEventArgs args)
        {
            if(null != FabPartBrowserPaneControl)
            {
                // The browser pane is hidden and the route-and-fill pane is initialized from doc
                // and args before it is made visible.
                FabPartBrowserPaneControl.Visibility = Visibility.Hidden;
            }
            if(null != FabPartRouteFillPaneControl)
            {
                FabPartRouteFillPaneControl.InitControls(doc, args);
                FabPartRouteFillPaneControl.Visibility = Visibility.Visible;
            }
        }

        public void ShowServiceSwapOutPane(Document doc, FabricationPartBrowserChangedEventArgs args)
        {
            // The flag is set before the null check, so swap-out mode is on even when the service
            // swap-out control is absent.
            FabPartUtility.IsSwapOutMode = true;
            if (null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.Visibility = Visibility.Hidden;
            }
            if (null != FabPartServiceSwapOutControl)
            {
                // The services view model from the shared store is initialized before its control
                // is shown.
                ViewModels.ViewModelStore.Instance.FabPartSwapOutServicesViewModel.InitControls(doc, args);
                FabPartServiceSwapOutControl.Visibility = Visibility.Visible;
                // hide path setting button and exclusion buttons
                Settings.Visibility = Visibility.Hidden;
                RoutingExclusionsBtn.Visibility = Visibility.Hidden;
                // Saving before hiding lets CloseServiceSwapOutPane put Reset Exclusions back as
                // it was.
                m_previousResetExclusionsVisibility = ResetExclusionsBtn.Visibility;
                ResetExclusionsBtn.Visibility = Visibility.Hidden;

                // Finish and Cancel are visible only while a swap-out pane is open; their handlers
                // end swap-out mode.
                FinishButton.Visibility = Visibility.Visible;
                CancelButton.Visibility = Visibility.Visible;
            }
        }

        public void ShowSizeSwapOutPane(Document doc, FabricationPartBrowserChangedEventArgs args)
        {
            FabPartUtility.IsSwapOutMode = true;
            if (null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.Visibility = Visibility.Hidden;
            }
            if (null != FabPartSizesSwapOutControl)
            {
                ViewModels.ViewModelStore.Instance.FabPartSwapOutSizesForChangeSizeViewModel.InitControls(doc, args);
                // The size view model also gets its mappings updated from the same args after
                // InitControls.
                ViewModels.ViewModelStore.Instance.FabPartSwapOutSizesForChangeSizeViewModel.UpdateMappings(args);
                FabPartSizesSwapOutControl.Visibility = Visibility.Visible;
                // hide path setting button and exclusion buttons
                Settings.Visibility = Visibility.Hidden;
                RoutingExclusionsBtn.Visibility = Visibility.Hidden;
                m_previousResetExclusionsVisibility = ResetExclusionsBtn.Visibility;
                ResetExclusionsBtn.Visibility = Visibility.Hidden;

                FinishButton.Visibility = Visibility.Visible;
                CancelButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Forwards to the route-and-fill pane; does nothing if that control is absent.
        /// </summary>
        public void AddPartsToListView(FabricationPartBrowserChangedEventArgs args)
        {
            if(null != FabPartRouteFillPaneControl)
            {
                FabPartRouteFillPaneControl.AddPartsToListView(args);
            }
        }

        public void UpdatePartsInListView(FabricationPartBrowserChangedEventArgs args)
        {
            if(null != FabPartRouteFillPaneControl)
            {
                FabPartRouteFillPaneControl.UpdatePartsInListView(args);
            }
        }

        public void CloseRouteAndFillPane()
        {
            if (null != FabPartRouteFillPaneControl)
            {
                // The route-and-fill pane is cleaned up before it is hidden, and the browser pane
                // is shown again.
                FabPartRouteFillPaneControl.CleanUp();
                FabPartRouteFillPaneControl.Visibility = Visibility.Hidden;
            }
            if (null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.Visibility = Visibility.Visible;
            }
        }

        public void CloseServiceSwapOutPane()
        {
            // Clearing the flag first ends the swap-out branch in Page_MouseLeave and UpdatePage.
            FabPartUtility.IsSwapOutMode = false;
            if(null != FabPartServiceSwapOutControl)
            {
                FabPartServiceSwapOutControl.Visibility = Visibility.Hidden;

                // The services view model from the store is cleaned up after its control is
                // hidden.
                ViewModels.ViewModelStore.Instance.FabPartSwapOutServicesViewModel.CleanUp();
            }
            if (null != FabPartBrowserPaneControl) {

                FabPartBrowserPaneControl.Visibility = Visibility.Visible;
            }

            // activate path and exclusion button
            Settings.Visibility = Visibility.Visible;
            RoutingExclusionsBtn.Visibility = Visibility.Visible;
            // Restores the visibility saved when the pane opened.
            ResetExclusionsBtn.Visibility = m_previousResetExclusionsVisibility;

            FinishButton.Visibility = Visibility.Hidden;
            CancelButton.Visibility = Visibility.Hidden;
        }

        public void CloseSizeSwapOutPane()
        {
            // Same restoring sequence as CloseServiceSwapOutPane, but for the size pane and its
            // view model.
            FabPartUtility.IsSwapOutMode = false;
            if(null != FabPartSizesSwapOutControl)
            {
                FabPartSizesSwapOutControl.Visibility = Visibility.Hidden;

                ViewModels.ViewModelStore.Instance.FabPartSwapOutSizesForChangeSizeViewModel.CleanUp();
            }
            if(null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.Visibility = Visibility.Visible;
            }

            // activate path and exclusion button
            Settings.Visibility = Visibility.Visible;
            RoutingExclusionsBtn.Visibility = Visibility.Visible;
            ResetExclusionsBtn.Visibility = m_previousResetExclusionsVisibility;
            FinishButton.Visibility = Visibility.Hidden;
            CancelButton.Visibility = Visibility.Hidden;
        }

        private void ResetExclusionsBtn_Click(object sender, RoutedEventArgs e)
        {
            // Returns silently when there is no user control or no current service.
            if (null == FabPartUtility.FabUserControl)
            {
                return;
            }
            FabricationService service = FabPartUtility.FabUserControl.GetCurrentService();
            if (null == service)
            {
                return;
            }

            // After the service's exclusion overrides are reset, the group combo and button list
            // are rebound so they show the reset state, and the multipoint routing button is
            // re-evaluated.
            service.ResetServiceExclusionOverrides();

            FabPartUtility.FabUserControl.RebindGroupComboProperties();
            FabPartUtility.FabUserControl.RebindButtonListProperties();
            FabPartUtility.FabUserControl.EnableOrDisableMultiPointRoutingButton();
        }

        public void SetMultiPointRouting(bool isRouting)
        {
            // While multipoint routing runs, Settings and takeoff on both service button kinds are
            // off; passing false turns them back on.
            Settings.IsEnabled = !isRouting;
            ServiceButton.CanTakeoff = !isRouting;
            ServiceButtonCondition.CanTakeoff = !isRouting;
            if (null != FabPartBrowserPaneControl)
            {
                FabPartBrowserPaneControl.SetIsMultiPointRouting(isRouting);
            }
        }

        private void Page_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the page notifies the route-and-fill operation during multipoint routing or
            // swap-out mode; in swap-out mode the two swap-out view models are notified as well.
            if (FabPartBrowserPaneControl.IsMultiPointRouting 
                || FabPartUtility.IsSwapOutMode)
            {
                FabPartOperation.OnRouteAndFillMouseLeave();
            }

            if (FabPartUtility.IsSwapOutMode)
            {
                ViewModels.ViewModelStore.Instance.FabPartSwapOutSizesForChangeSizeViewModel.OnMouseLeave();
                ViewModels.ViewModelStore.Instance.FabPartSwapOutSizesForChangeServiceViewModel.OnMouseLeave();
            }
        }

        public void EnableOrDisableRoutingExclusionsButton(bool enable)
        {
            // Sets the button's enabled state, then applies the same Reset Exclusions visibility
            // and Settings state as the click handler, from the current routing state without
            // flipping it.
            RoutingExclusionsBtn.IsEnabled = enable;
            if (ServiceButton.IsRouting)
            {
                ResetExclusionsBtn.Visibility = Visibility.Visible;
                Settings.IsEnabled = false;
            }
            else
            {
                ResetExclusionsBtn.Visibility = Visibility.Hidden;
                Settings.IsEnabled = true;
            }
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // Both swap-out view models receive their mouse-leave handling before swap-out mode is
            // finished.
            ViewModels.ViewModelStore.Instance.FabPartSwapOutSizesForChangeSizeViewModel.OnMouseLeave();
            ViewModels.ViewModelStore.Instance.FabPartSwapOutSizesForChangeServiceViewModel.OnMouseLeave();

            UIFabricationUtils.FinishSwapOutMode();
            return;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel hands straight to CancelSwapOutMode, without the mouse-leave notifications
            // that Finish sends.
            UIFabricationUtils.CancelSwapOutMode();
            return;
        }
    }
}
