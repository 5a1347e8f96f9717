using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Diagnostics;

namespace FabricationPartBrowser
{
    /// <summary>
    /// Use this event handler to select fabrication part type (receving by drop handler)
    /// </summary>
    public class SelectFabPartTypeEventHandler : IExternalEventWorker
    {
        /// <summary>
        /// Fabrication service button (data) for the Loaded entries
        /// </summary>
        public FabricationServiceButton FabServiceButton { get; set; }

        public string GetName()
        {
            return "SelectFabPartTypeEventHandler";
        }

        public string GetDescription()
        {
            return "Select fabrication part type with API.";
        }

        /// <summary>
        /// Validates the button like the other workers before placing the part in the active UI
        /// document.
        /// </summary>
        public void Execute(UIApplication revitApp)
        {
            Debug.WriteLine("--Handle worker SelectFabPartTypeEventHandler begin--");


            if (FabServiceButton != null)
            {
                // Get the service information of the selected part type 
                int serviceId = FabServiceButton.ServiceId;
                int groupIndex = FabServiceButton.GroupIndex;
                int buttonIndex = FabServiceButton.ButtonIndex;

                if (serviceId <= 0 || groupIndex < 0 || buttonIndex < 0)
                {
                    
                    Helper.debugWarning(@"Invalid fabrication service button data", true);
                    return;
                }
                Document document = revitApp.ActiveUIDocument.Document;

                UIFabricationUtils.PlaceFabricationPart(document, FabServiceButton);
            }

            Debug.WriteLine("--Handle worker SelectFabPartTypeEventHandler end--");

        }
    }

    /// <summary>
    /// The external event handler which runs one worker at a time.
    /// </summary>
    public class FabPartBrowserExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Each handler owns one journalable ExternalEvent, so its requests are recorded in and
        /// replayed from Revit journals.
        /// </summary>
        private ExternalEvent m_event;

        /// <summary>
        /// The worker to run when the event is executed.
        /// </summary>
        public IExternalEventWorker Worker { get; set; }

        /// <summary>
        /// Whether this handler holds a worker.
        /// </summary>
        public bool InUsing
        {
            // A handler counts as busy from RaiseEvent until Execute finishes. Worker doubles as
            // the busy flag.
            get { return Worker != null; }
        }

        public FabPartBrowserExternalEventHandler()
        {
            m_event = ExternalEvent.CreateJournalable(this);
            Worker = null;
        }

        /// <summary>
        /// After this the handler can no longer raise its event.
        /// </summary>
        public void Destroy()
        {
            m_event.Dispose();
        }

        [Conditional("DEBUG")]
        public void OnEventWorkerBegin()
        {
            Debug.WriteLine("--Event worker begin--");
        }

        [Conditional("DEBUG")]
        public void OnEventWorkerEnd()
        {
            Debug.WriteLine("--Event worker end--");
        }

        [Conditional("DEBUG")]
        public void OnRaiseEventBegin()
        {
            Debug.WriteLine("--Raise event begin--");
        }

        /// <summary>
        /// A second worker is refused while one is pending, and so is a null worker. If Revit does
        /// not accept the request, Worker is cleared so the handler is free again.
        /// </summary>
        public bool RaiseEvent(IExternalEventWorker theWorker)
        {
            if (InUsing)
            {
                return false;
            }

            if (theWorker == null)
            {
                return false;
            }

            Worker = theWorker;
            ExternalEventRequest request = m_event.Raise();
            if (request != ExternalEventRequest.Accepted)
            {
                Worker = null;
                return false;
            }

            return true;
        }

        public void Execute(UIApplication app)
        {
            try
            {
                // During journal playback the flag is refreshed before each worker runs, so it
                // turns false once replay has ended.
                if (GlobalInfo.IsPlayingback)
                {
                    GlobalInfo.UpdateJournalPlayback();
                }

                Worker.Execute(app);
            }
            finally
            {
                // Cleared after every run, whether the worker returned or threw, which frees the
                // handler for the next RaiseEvent. What a worker throws goes on to the host.
                Worker = null;
            }
        }

        public string GetName()
        {
            return "FabPartBrowserExternalEventHandler";
        }
    }
}
