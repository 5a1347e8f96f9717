/*
 * Hands Revit the Fabrication Part Browser's page, editor interaction and help context when the
 * dockable pane is set up, taking the page and interaction from the pane object given to the
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;

namespace FabricationPartBrowser
{
    public class FabPartBrowserPaneProvider : IDockablePaneProvider
    {
        FabPartBrowerPane m_Pane;

        public FabPartBrowserPaneProvider(FabPartBrowerPane pane)
        {
            m_Pane = pane;
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            Page page = m_Pane.GetPage();

            // With no page the method returns before setting any data, so the pane gets no
            // content.
            if (null == page)
            {
                Exception ex = new System.InvalidProgramException("Failed to setup Fabrication Part Browser dockable pane.");
                return;
            }

            data.FrameworkElement = page;
            data.ContextualHelp = new ContextualHelp(ContextualHelpType.ContextId, "HID_TOGGLE_FABPART_BROWSER");
            data.EditorInteraction = m_Pane.GetEditorInteraction();
            // The pane starts hidden until it is shown.
            data.VisibleByDefault = false;
        }
    }
}
