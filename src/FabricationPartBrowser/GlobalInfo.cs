/*
 * Holds the add-in's process-wide state: the current document, UI document and application, and
 * per-document tables for default browser settings, configuration dates and pending configuration
 * changes. Every per-document table is keyed by the document's GetHashCode value, so an entry is
 * found again only through a document giving the same hash. Setting CurrentDoc also registers the
 * document in OpeningDocuments, and closeDocument later drops it and its default settings. The
 * class also keeps the journal-playback flag, a lazily created action queue, and a debug log path
 * that is fixed on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace FabricationPartBrowser
{
    public static class GlobalInfo
    {
        #region Global Data 
        public static Autodesk.Revit.DB.Document CurrentDoc
        {
            get { return s_CurrentDoc; }
            set {
                // A null value clears the current document and leaves OpeningDocuments as it is. A
                // non-null value adds or replaces the entry under its hash.
                if (value != null)
                {
                    int keyCode = value.GetHashCode();
                    OpeningDocuments[keyCode] = value;
                }

                s_CurrentDoc = value;
            }
            
        }

        public static Autodesk.Revit.UI.UIDocument CurrentUIDoc { get; set; }

        public static Autodesk.Revit.UI.UIApplication UIApp { get; set; }

        private static bool s_IsPlayingback = false;

        /// <summary>
        /// Per-document browser settings; GetDefaultSetting gives null for a null document or one
        /// with no entry.
        /// </summary>
        private static Dictionary<int, Fabrication.PartBrowserSettings> DefaultSettings 
            = new Dictionary<int, Fabrication.PartBrowserSettings>();

        /// <summary>
        /// Per-document configuration date; the getter returns -1 when no date is stored.
        /// </summary>
        private static Dictionary<int, int> FabConfigLastModifiedDate
            = new Dictionary<int, int>();

        /// <summary>
        /// Creates OpeningDocuments, an auto-property with a private setter, so that it exists
        /// before the CurrentDoc setter first writes to it.
        /// </summary>
        static GlobalInfo()
        {
            OpeningDocuments = new Dictionary<int, Autodesk.Revit.DB.Document>();
            s_IsPlayingback = false;
        }

        /// <summary>
        /// Backing field of CurrentDoc. Writing it directly skips the OpeningDocuments registration
        /// done by the setter.
        /// </summary>
        public static Autodesk.Revit.DB.Document s_CurrentDoc = null;

        /// <summary>
        /// Created on the first read of ActionQueue.
        /// </summary>
        private static Queue<Action> s_actionQueue;

        #endregion

        #region Methods Stored Setting
        /// <summary>
        /// Get the default setting of specified Revit doc from global dictionary.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>The default setting of specified Revit doc.</returns>
        public static Fabrication.PartBrowserSettings GetDefaultSetting(Autodesk.Revit.DB.Document doc)
        {
            if (doc != null)
            {
                int keyCode = doc.GetHashCode();
                if (DefaultSettings.ContainsKey(keyCode)) return DefaultSettings[keyCode];
            }

            return null;
        }

        /// <summary>
        /// Set the default setting of specified Revit doc into global dictionary.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="setting"></param>
        public static void SetDefaultSetting(Autodesk.Revit.DB.Document doc, Fabrication.PartBrowserSettings setting)
        {
            if (doc != null)
            {
                int keyCode = doc.GetHashCode();
                DefaultSettings[keyCode] = setting;
            }
        }

        public static int GetFabConfigLastModifiedDate(Autodesk.Revit.DB.Document doc)
        {
            if (doc != null)
            {
                int keyCode = doc.GetHashCode();
                if (FabConfigLastModifiedDate.ContainsKey(keyCode))
                    return FabConfigLastModifiedDate[keyCode];
            }

            return -1;
        }

        public static void SetFabConfigLastModifiedDate(Autodesk.Revit.DB.Document doc, int lastModifiedDate)
        {
            if (doc != null)
            {
                int keyCode = doc.GetHashCode();
                FabConfigLastModifiedDate[keyCode] = lastModifiedDate;
            }
        }

        /// <summary>
        /// Queue of actions to be run later.
        /// </summary>
        public static Queue<Action> ActionQueue
        {
            get
            {
                if (s_actionQueue == null)
                {
                    s_actionQueue = new Queue<Action>();
                }

                return s_actionQueue;
            }
        }

        /// <summary>
        /// Opening Documents, this represents all opening documents.
        /// </summary>
        public static Dictionary<int, Autodesk.Revit.DB.Document> OpeningDocuments
        {
            // Assigned only by the static constructor.
            get;
            private set;
        }

        /// <summary>
        /// Close a document.
        /// </summary>
        /// <param name="doc"></param>
        public static void closeDocument(Autodesk.Revit.DB.Document doc)
        { 
            // A null document is ignored. Only the OpeningDocuments and DefaultSettings entries
            // are removed; the stored configuration date and the configuration-changed mark stay.
            if(doc != null)
            {
                int keyCode = doc.GetHashCode();
                if (OpeningDocuments.ContainsKey(keyCode))
                {
                    OpeningDocuments.Remove(keyCode);
                }
                if (DefaultSettings.ContainsKey(keyCode))
                {
                    DefaultSettings.Remove(keyCode);
                }   
            }
        }
        #endregion

        #region Methods for Information
        /// <summary>
        /// The assembly name with directory path of the Add-on.
        /// </summary>
        public static string AssemblyName
        {
            get { return Assembly.GetExecutingAssembly().Location; }
        }

        /// <summary>
        /// The assembly directory path of the Add-on.
        /// </summary>
        public static string AssemblyDirectory
        {
            get { return System.IO.Path.GetDirectoryName(AssemblyName); }
        }

        private const string DebugLogTextFileShortName = "FabPartBrowsers_";
        private static string s_DebugLogTextFilePath = null;

        public static string DebugLogTextFilePath
        {
            get {
                // Built once on the first read and reused after that: the temp directory, a
                // FabPartBrowsers folder created if missing, then FabPartBrowsers_ followed by a
                // yyyyMMddHHmmss timestamp and .log.
                if( string.IsNullOrEmpty(s_DebugLogTextFilePath)) {
                    string runTimeMoment = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                                        
                    string tempPath = System.IO.Path.GetTempPath();
                    string directoryPath = tempPath + System.IO.Path.DirectorySeparatorChar + "FabPartBrowsers";
                    if (!System.IO.Directory.Exists(directoryPath)) {
                        System.IO.Directory.CreateDirectory(directoryPath);
                    }

                    s_DebugLogTextFilePath = directoryPath +  System.IO.Path.DirectorySeparatorChar + DebugLogTextFileShortName + runTimeMoment + ".log";
                }

                return s_DebugLogTextFilePath;
            }
        }

        /// <summary>
        /// Starts false. FabPartBrowserExternalEventHandler.Execute refreshes it through
        /// UpdateJournalPlayback only while it reads true.
        /// </summary>
        public static bool IsPlayingback
        {
            get { return s_IsPlayingback; }
        }

        public static void UpdateJournalPlayback()
        {
            s_IsPlayingback = Autodesk.Revit.UI.UIFabricationUtils.IsJournalReplaying();
        }

        #endregion

        #region Stored act on Document

        private static List<int> s_docsHasConfigChangedWhenBrowserHidden = new List<int>();

        /// <summary>
        /// Remember the docs that have Fab Config Changed, So cannot send issue it to Update Fab-Part Browser.
        /// </summary>
        /// <param name="doc"></param>
        public static void MarkFabConfigChanged(Autodesk.Revit.DB.Document doc, bool bChanged)
        {
            // Unlike the other per-document methods, this one has no null check, so the document
            // must not be null. True adds the hash only if it is absent, and false removes it only
            // if it is present, so the list never holds duplicates. Other combinations change
            // nothing.
            int keyCode = doc.GetHashCode();
            
            if (s_docsHasConfigChangedWhenBrowserHidden.Contains(keyCode) && bChanged == false)
            {
                s_docsHasConfigChangedWhenBrowserHidden.Remove(keyCode);
                return;
            }
                    
            if(s_docsHasConfigChangedWhenBrowserHidden.Contains(keyCode) == false && bChanged == true)
            {
                s_docsHasConfigChangedWhenBrowserHidden.Add(keyCode);
                return;
            }
        }

        public static bool IsFabConfigChanged(Autodesk.Revit.DB.Document doc)
        {
            int keyCode = doc.GetHashCode();

            return s_docsHasConfigChangedWhenBrowserHidden.Contains(keyCode);
        }

        #endregion

        #region Judgeable Helpers
        /// <summary>
        /// Check if the fabrication part browser is in a valid mode.
        /// When in a valid mode, the browser will display browser page content, otherwise the browser will display no content.
        /// </summary>
        /// <returns></returns>
        public static bool IsValidJournalingMode()
        {
            // Returns false when there is no current document, for family documents, in sketch
            // mode, or in an edit mode that is neither group nor assembly editing. Group editing
            // in a project, for example, still counts as valid.
            if (CurrentDoc == null)
            {
                return false;
            }

            // Check whether in the valid mode
            if (CurrentDoc.IsFamilyDocument || Autodesk.Revit.UI.BrowserUtility.IsInSketchMode(CurrentDoc) ||
                (Autodesk.Revit.UI.BrowserUtility.IsInEditMode(CurrentDoc) &&
                !Autodesk.Revit.UI.BrowserUtility.IsInGroupEditMode(CurrentDoc) &&
                !Autodesk.Revit.UI.BrowserUtility.IsInAssemblyEditMode(CurrentDoc)))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
