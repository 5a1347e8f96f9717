/*
 * Keeps one shared pool of external-event handlers so that browser UI code can hand a worker to
 * Revit to run later in an API context. RegisterHandlers must fill the pool before RaiseEvent is
 * used, because FindUsableHandler indexes the list directly; Destroy disposes each handler's event
 * and empties the list. RaiseEvent checks the current document, then takes the next free handler
 * in round-robin order. FindUsableHandler and RaiseEvent share m_curIndex to remember where the
 * last search stopped.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Text;

namespace FabricationPartBrowser
{
    /// <summary>
    /// The ExternalEventManager is a singleton class providing means
    /// to simplify Revit ExternalEvent management.
    /// </summary>
    public class FabPartBrowserExternalEventHandlerManager
    {
        /// <summary>
        /// Size of the pool, and so the number of workers that can wait or run at once. A
        /// twenty-first request while all of them are busy is refused.
        /// </summary>
        private const int HandlerPoolCount = 20;

        /// <summary>
        /// Slot most recently handed out. It starts at 0, so the first search begins at slot 1.
        /// </summary>
        private int m_curIndex;
        private List<FabPartBrowserExternalEventHandler> m_pool;

        #region Constructor
        protected FabPartBrowserExternalEventHandlerManager()
        {
            m_pool = new List<FabPartBrowserExternalEventHandler>(HandlerPoolCount);
        }
        #endregion

        #region Static variables
        private static FabPartBrowserExternalEventHandlerManager _instance;
        #endregion

        public static FabPartBrowserExternalEventHandlerManager Instance
        {
            get
            {
                // Created lazily on the first read and reused after that; the protected
                // constructor leaves this property as the way to get one.
                if (_instance == null)
                    _instance = new FabPartBrowserExternalEventHandlerManager();

                return _instance;
            }
        }

        #region Operations
        public void RegisterHandlers()
        {
            for (var i = 0; i < HandlerPoolCount; i++)
            {
                m_pool.Add(new FabPartBrowserExternalEventHandler());
            }
        }

        public void Destroy()
        {
            foreach (FabPartBrowserExternalEventHandler handler in m_pool)
            {
                handler.Destroy();
            }

            m_pool.Clear();
        }

        public bool RaiseEvent(IExternalEventWorker theWorker)
        {
            // Returns false without raising anything when there is no current document or placing
            // parts is not allowed in it.
            Document doc = GlobalInfo.CurrentDoc;
            
            if (doc == null)
            {
                return false;
            }

            if(UIFabricationUtils.IsAllowedToPlacePart(doc) == false)
            {
                return false;
            }

            FabPartBrowserExternalEventHandler handler = FindUsableHandler();
            if (handler == null)
            {
                Helper.debugWarning(@"Invalid fabrication service button data", true);
                return false;
            }

            // FindUsableHandler returned slot m_curIndex + 1 without moving the index, so this
            // step makes the index point at the slot just used. Example: with the index at 4,
            // slots 5 and 6 busy and slot 7 free, the search leaves the index at 6 and returns
            // slot 7, and this line sets it to 7.
            m_curIndex = (m_curIndex + 1) % HandlerPoolCount;
            return handler.RaiseEvent(theWorker);
        }

        private String GenerateEventPoolOverflowStatus()
        {
            // Generate a status report on all busy workers
            StringBuilder retVal = new StringBuilder();
            retVal.AppendLine("External Event pool overflow status:");

            // Only handlers that hold a worker are listed, one worker name per line after the
            // header.
            foreach (FabPartBrowserExternalEventHandler h in m_pool)
            {
                if (h.InUsing)
                {
                    lock (h.Worker)
                    {
                        retVal.AppendLine(h.Worker.GetName());
                    }
                }
            }
            return retVal.ToString();
        }


        private FabPartBrowserExternalEventHandler FindUsableHandler()
        {
            // The slots are checked in turn from the next one, passing over busy ones, so a
            // request is refused only when every handler is busy.
            for (int i = 0; i < HandlerPoolCount; i++)
            {
                int index = (m_curIndex + 1) % HandlerPoolCount;
                if (!m_pool[index].InUsing)
                {
                    return m_pool[index];
                }
                m_curIndex = index;
            }

            return null;
        }
        #endregion
    }
}
