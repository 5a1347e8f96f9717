/*
 * Two workers for the browser's external-event pool: one opens the fabrication settings dialog for
 * the current document, and the other starts multi-point routing for a chosen service group. Each
 * runs inside FabPartBrowserExternalEventHandler.Execute, which clears the worker afterwards, so
 * any exception they rethrow goes on to the host.
 */
using FabSettings;
using System;
using System.Diagnostics;

namespace FabricationPartBrowser
{
    /// <summary>
    /// External handler of fabrication settings
    /// </summary>
    public class OpenFabPartSettingsEventHandler : IExternalEventWorker
    {
        public string GetName()
        {
            return "OpenFabPartSettingsEventHandler";
        }

        public string GetDescription()
        {
            return "Open Fabrication Settings Dialog.";
        }

        public void Execute(Autodesk.Revit.UI.UIApplication revitApp)
        {
            Debug.WriteLine("--Handle worker OpenFabPartSettingsEventHandler begin--");

            FabSettingsDialog fabSettingsDialog = null;
            try
            {
                fabSettingsDialog = new FabSettingsDialog(GlobalInfo.CurrentDoc);
                FabPartBrowserApplication.SetWindowOwnerAsMainWindow(fabSettingsDialog);
                // The dialog is modal, so this worker, and the handler slot it occupies, stays
                // busy until the dialog closes.
                fabSettingsDialog.ShowDialog();
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
            {
                // Only this exact message is absorbed. The dialog is closed if it is still
                // visible, and the worker returns quietly without writing its closing debug line.
                // Any other InvalidOperationException is rethrown.
                if (ex.Message == "Failed to launch the help.")
                {
                    if (fabSettingsDialog != null && fabSettingsDialog.IsVisible)
                    {
                        fabSettingsDialog.Close();
                    }

                    return;
                }

                throw ex;
            }

            catch (Exception ex)
            {
                throw ex;
            }

            Debug.WriteLine("--Handle worker OpenFabPartSettingsEventHandler end--");
        }
    }

    /// <summary>
    /// External handler of multi-point routing
    /// </summary>
    public class MultiPointRouteEventHandler : IExternalEventWorker
    {
        /// <summary>
        /// The selected service group to route
        /// </summary>
        public Fabrication.ServiceGroup RouteServiceGroup = null;

        public string GetName()
        {
            return "MultiPointRouteEventHandler";
        }

        public string GetDescription()
        {
            return "Begin Fabrication Part Multi-Point Routing.";
        }

        public void Execute(Autodesk.Revit.UI.UIApplication revitApp)
        {
            try
            {
                Debug.WriteLine("--Handle worker MultiPointRouteEventHandler begin--");

                // A null group makes the worker do nothing. The checks below require a positive
                // service id and a non-negative group index; for example, id 0 or index -1 shows a
                // warning and stops.
                if (RouteServiceGroup != null)
                {
                    // Get the service information of the selected part type 
                    int ServiceId = RouteServiceGroup.GetServiceId();
                    int GroupIndex = RouteServiceGroup.GroupIndex;

                    if (ServiceId <= 0 || GroupIndex < 0)
                    {
                        Helper.debugWarning(@"Invalid fabrication service group data", true);
                        return;
                    }

                    // Routing uses the active UI document, not GlobalInfo.CurrentDoc.
                    Autodesk.Revit.DB.Document document = revitApp.ActiveUIDocument.Document;

                    Autodesk.Revit.UI.UIFabricationUtils.RouteFabricationService(document, ServiceId, GroupIndex);
                }

                Debug.WriteLine("--Handle worker MultiPointRouteEventHandler end--");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
