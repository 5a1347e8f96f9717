// Stand-in for the host application's UI API (namespaces Autodesk.Revit.UI, .UI.Events,
// .ApplicationServices and .Exceptions): the application with its events, dockable panes,
// external events, drag and drop, and plain dialogs. Members marked "host side" play what the
// host itself does (activating a view, its idle step, a drop, closing a document); the example
// and the tests call them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : Exception
    {
        public InvalidOperationException(string message) : base(message)
        {
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs> DocumentClosing;

        internal void OnDocumentChanged(Document document)
        {
            Autodesk.Revit.UI.UIApplication.Raise(DocumentChanged, this, new Autodesk.Revit.DB.Events.DocumentChangedEventArgs(document));
        }

        internal void OnDocumentClosing(Document document)
        {
            Autodesk.Revit.UI.UIApplication.Raise(DocumentClosing, this, new Autodesk.Revit.DB.Events.DocumentClosingEventArgs(document));
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document m_document;

        internal DocumentChangedEventArgs(Document document)
        {
            m_document = document;
        }

        public Document GetDocument()
        {
            return m_document;
        }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        internal DocumentClosingEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(View currentActiveView)
        {
            CurrentActiveView = currentActiveView;
        }

        public View CurrentActiveView { get; private set; }

        public Document Document
        {
            get { return CurrentActiveView.Document; }
        }
    }

    public class DockableFrameVisibilityChangedEventArgs : EventArgs
    {
        internal DockableFrameVisibilityChangedEventArgs(DockablePaneId paneId, bool shown)
        {
            PaneId = paneId;
            DockableFrameShown = shown;
        }

        public DockablePaneId PaneId { get; private set; }

        public bool DockableFrameShown { get; private set; }
    }

    public class IdlingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// What the host asks of the fabrication part browser.
    /// </summary>
    public enum FabricationPartBrowserOperation
    {
        RouteAndFillShow,
        RouteAndFillAddParts,
        RouteAndFillUpdateParts,
        RouteAndFillClose,
        ServiceSwapOutShow,
        ServiceSwapOutUpdatePartTypeMappings,
        ServiceSwapOutUpdateSizeMappings,
        ServiceSwapOutShowInlineFittings,
        ServiceSwapOutClose,
        SizeSwapOutShow,
        SizeSwapOutClose,
        MultiPointRoutingStarted,
        MultiPointRoutingEnded,
        FabricationPartSelected,
    }

    /// <summary>
    /// The operation and the data that goes with it; the host side fills it with the setters.
    /// </summary>
    public class FabricationPartBrowserChangedEventArgs : EventArgs
    {
        public FabricationPartBrowserChangedEventArgs(FabricationPartBrowserOperation operation)
        {
            Operation = operation;
        }

        public FabricationPartBrowserOperation Operation { get; private set; }

        /// <summary>
        /// The service routed, or the service of the selected part.
        /// </summary>
        public int ServiceId { get; set; }

        public int NumberOfSolutions { get; set; }

        /// <summary>
        /// The part types of the solutions, of the parts swapped out, or of the selected part.
        /// </summary>
        public ISet<ElementId> FabricationPartTypeIds { get; set; } = new HashSet<ElementId>();
        public IDictionary<ElementId, int> AllSolutionsPartsTypeCounts { get; set; } = new Dictionary<ElementId, int>();
        public IDictionary<ElementId, int> FilteredSolutionsPartsTypeCounts { get; set; } = new Dictionary<ElementId, int>();
        public ISet<ElementId> RequiredFabricationPartTypeIds { get; set; } = new HashSet<ElementId>();
        public ISet<ElementId> CurrentSolutionPartTypeIds { get; set; } = new HashSet<ElementId>();

        public ISet<int> ServiceSwapOutServiceIds { get; set; } = new HashSet<int>();
        public ConnectorDomainType ServiceSwapOutDomain { get; set; }
        public ISet<ConnectorProfileType> ServiceSwapOutProfiles { get; set; } = new HashSet<ConnectorProfileType>();
        public ISet<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap> ServiceSwapOutInitialSizes { get; set; } = new HashSet<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap>();
        public IDictionary<ElementId, ISet<ElementId>> ServiceSwapOutPartTypeMappings { get; set; } = new Dictionary<ElementId, ISet<ElementId>>();
        public IDictionary<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap, ISet<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap>> ServiceSwapOutSizeMappings { get; set; }
            = new Dictionary<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap, ISet<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap>>();

        public ISet<ElementId> GetFabricationPartTypeIds() { return FabricationPartTypeIds; }
        public IDictionary<ElementId, int> GetAllSolutionsPartsTypeCounts() { return AllSolutionsPartsTypeCounts; }
        public IDictionary<ElementId, int> GetFilteredSolutionsPartsTypeCounts() { return FilteredSolutionsPartsTypeCounts; }
        public ISet<ElementId> GetRequiredFabricationPartTypeIds() { return RequiredFabricationPartTypeIds; }
        public ISet<ElementId> GetCurrentSolutionPartTypeIds() { return CurrentSolutionPartTypeIds; }
        public ISet<int> GetServiceSwapOutServiceIds() { return ServiceSwapOutServiceIds; }
        public ConnectorDomainType GetServiceSwapOutDomain() { return ServiceSwapOutDomain; }
        public ISet<ConnectorProfileType> GetServiceSwapOutProfiles() { return ServiceSwapOutProfiles; }
        public ISet<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap> GetServiceSwapOutInitialSizes() { return ServiceSwapOutInitialSizes; }
        public IDictionary<ElementId, ISet<ElementId>> GetServiceSwapOutPartTypeMappings() { return ServiceSwapOutPartTypeMappings; }
        public IDictionary<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap, ISet<Autodesk.Revit.DB.Fabrication.FabricationPartSizeMap>> GetServiceSwapOutSizeMappings() { return ServiceSwapOutSizeMappings; }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed,
        Cancelled,
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
    }

    /// <summary>
    /// The running host application.
    /// </summary>
    public class UIApplication
    {
        private static object s_dragData;
        private static IDropHandler s_dropHandler;

        private readonly Dictionary<DockablePaneId, DockablePane> m_panes = new Dictionary<DockablePaneId, DockablePane>();

        public UIApplication()
        {
            ControlledApplication = new ControlledApplication();
        }

        internal ControlledApplication ControlledApplication { get; private set; }

        public UIDocument ActiveUIDocument { get; private set; }

        /// <summary>
        /// The stand-in has no main window.
        /// </summary>
        public IntPtr MainWindowHandle
        {
            get { return IntPtr.Zero; }
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged;
        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<FabricationPartBrowserChangedEventArgs> FabricationPartBrowserChanged;

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            return m_panes[id];
        }

        internal void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            m_panes.Add(id, new DockablePane(this, id, title, provider));
        }

        internal void OnDockableFrameVisibilityChanged(DockablePaneId id, bool shown)
        {
            Raise(DockableFrameVisibilityChanged, this, new DockableFrameVisibilityChangedEventArgs(id, shown));
        }

        public IList<RevitCommandId> PostedCommands { get; } = new List<RevitCommandId>();

        /// <summary>
        /// Host side: what add-in event handlers and external event handlers threw. The host calls
        /// each handler on its own and goes on after one throws.
        /// </summary>
        public static IList<Exception> AddInExceptions { get; } = new List<Exception>();

        internal static void Raise<T>(EventHandler<T> handlers, object sender, T args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (EventHandler<T> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(sender, args);
                }
                catch (Exception ex)
                {
                    AddInExceptions.Add(ex);
                }
            }
        }

        public void PostCommand(RevitCommandId commandId)
        {
            PostedCommands.Add(commandId);
        }

        /// <summary>
        /// Starts dragging the data; the handler gets it when the host drops it onto a view.
        /// </summary>
        public static void DoDragDrop(object data, IDropHandler handler)
        {
            s_dragData = data;
            s_dropHandler = handler;
        }

        /// <summary>
        /// Host side: the user activates a view.
        /// </summary>
        public void ActivateView(View view)
        {
            view.Document.Application = ControlledApplication;
            ActiveUIDocument = new UIDocument(view.Document);
            Raise(ViewActivated, this, new ViewActivatedEventArgs(view));
        }

        /// <summary>
        /// Host side: the idle step, which raises Idling and runs the external events raised so far.
        /// </summary>
        public void Idle()
        {
            Raise(Idling, this, new IdlingEventArgs());
            foreach (ExternalEvent externalEvent in ExternalEvent.TakePending())
            {
                try
                {
                    externalEvent.Handler.Execute(this);
                }
                catch (Exception ex)
                {
                    AddInExceptions.Add(ex);
                }
            }
        }

        /// <summary>
        /// Host side: the user drops what is being dragged onto a view. Returns whether the drop handler took it.
        /// </summary>
        public bool DropOnView(View view)
        {
            object data = s_dragData;
            IDropHandler handler = s_dropHandler;
            s_dragData = null;
            s_dropHandler = null;
            if (handler == null)
            {
                return false;
            }
            UIDocument uiDocument = new UIDocument(view.Document);
            IControllableDropHandler controllable = handler as IControllableDropHandler;
            if (controllable != null && !controllable.CanExecute(uiDocument, data, view.Id))
            {
                return false;
            }
            handler.Execute(uiDocument, data);
            return true;
        }

        /// <summary>
        /// Host side: the fabrication tools tell the part browser what they need.
        /// </summary>
        public void NotifyFabricationPartBrowser(FabricationPartBrowserChangedEventArgs args)
        {
            Raise(FabricationPartBrowserChanged, this, args);
        }

        /// <summary>
        /// Host side: the user closes a document.
        /// </summary>
        public void CloseDocument(Document document)
        {
            ControlledApplication.OnDocumentClosing(document);
            document.IsValidObject = false;
            if (ActiveUIDocument != null && ActiveUIDocument.Document == document)
            {
                ActiveUIDocument = null;
            }
        }
    }

    /// <summary>
    /// The application as an add-in sees it while it starts.
    /// </summary>
    public class UIControlledApplication
    {
        private readonly UIApplication m_application;

        public UIControlledApplication(UIApplication application)
        {
            m_application = application;
        }

        public ControlledApplication ControlledApplication
        {
            get { return m_application.ControlledApplication; }
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add { m_application.ViewActivated += value; }
            remove { m_application.ViewActivated -= value; }
        }

        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged
        {
            add { m_application.DockableFrameVisibilityChanged += value; }
            remove { m_application.DockableFrameVisibilityChanged -= value; }
        }

        public event EventHandler<IdlingEventArgs> Idling
        {
            add { m_application.Idling += value; }
            remove { m_application.Idling -= value; }
        }

        public event EventHandler<FabricationPartBrowserChangedEventArgs> FabricationPartBrowserChanged
        {
            add { m_application.FabricationPartBrowserChanged += value; }
            remove { m_application.FabricationPartBrowserChanged -= value; }
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            m_application.RegisterDockablePane(id, title, provider);
        }
    }

    public class DockablePaneId : IEquatable<DockablePaneId>
    {
        public DockablePaneId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; private set; }

        public bool Equals(DockablePaneId other)
        {
            return other != null && other.Guid == Guid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DockablePaneId);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
        public ContextualHelp ContextualHelp { get; set; }
        public EditorInteraction EditorInteraction { get; set; }
        public bool VisibleByDefault { get; set; }
    }

    /// <summary>
    /// A registered pane. Its provider sets it up when it is first shown; the host then journals
    /// the controls of the add-in shown in it.
    /// </summary>
    public class DockablePane
    {
        private readonly UIApplication m_application;
        private readonly DockablePaneId m_id;
        private readonly IDockablePaneProvider m_provider;
        private DockablePaneProviderData m_data;
        private bool m_shown;

        internal DockablePane(UIApplication application, DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            m_application = application;
            m_id = id;
            m_provider = provider;
            Title = title;
        }

        public string Title { get; private set; }

        public bool IsShown()
        {
            return m_shown;
        }

        public void Show()
        {
            if (m_data == null)
            {
                m_data = new DockablePaneProviderData();
                m_provider.SetupDockablePane(m_data);
                AddInJournalClient.WPFJournalControl.Attach(m_provider.GetType().Assembly);
            }
            m_shown = true;
            m_application.OnDockableFrameVisibilityChanged(m_id, true);
        }

        public void Hide()
        {
            m_shown = false;
            m_application.OnDockableFrameVisibilityChanged(m_id, false);
        }
    }

    public enum EditorInteractionType
    {
        Dismiss,
        KeepAlive,
    }

    public class EditorInteraction
    {
        public EditorInteraction(EditorInteractionType interactionType)
        {
            InteractionType = interactionType;
        }

        public EditorInteractionType InteractionType { get; set; }
    }

    public enum ContextualHelpType
    {
        ContextId,
        ChmFile,
    }

    /// <summary>
    /// The stand-in has no help system, so launching shows nothing.
    /// </summary>
    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        public ContextualHelpType HelpType { get; private set; }
        public string HelpPath { get; private set; }

        public void Launch()
        {
        }
    }

    public enum PostableCommand
    {
    }

    public class RevitCommandId
    {
        private RevitCommandId(PostableCommand command)
        {
            Command = command;
        }

        public PostableCommand Command { get; private set; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand command)
        {
            return new RevitCommandId(command);
        }
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Pending,
        Denied,
        TimedOut,
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>
    /// An event whose handler the host runs in its next idle step.
    /// </summary>
    public class ExternalEvent : IDisposable
    {
        private static readonly List<ExternalEvent> s_pending = new List<ExternalEvent>();
        private bool m_disposed;

        private ExternalEvent(IExternalEventHandler handler)
        {
            Handler = handler;
        }

        internal IExternalEventHandler Handler { get; private set; }

        public static ExternalEvent CreateJournalable(IExternalEventHandler handler)
        {
            return new ExternalEvent(handler);
        }

        public ExternalEventRequest Raise()
        {
            if (m_disposed)
            {
                return ExternalEventRequest.Denied;
            }
            if (s_pending.Contains(this))
            {
                return ExternalEventRequest.Pending;
            }
            s_pending.Add(this);
            return ExternalEventRequest.Accepted;
        }

        internal static IList<ExternalEvent> TakePending()
        {
            List<ExternalEvent> pending = s_pending.ToList();
            s_pending.Clear();
            return pending;
        }

        public void Dispose()
        {
            m_disposed = true;
            s_pending.Remove(this);
        }
    }

    public interface IDropHandler
    {
        void Execute(UIDocument document, object data);
    }

    public interface IControllableDropHandler : IDropHandler
    {
        bool CanExecute(UIDocument document, object data, ElementId dropViewId);
    }

    /// <summary>
    /// Answers from the document's edit state.
    /// </summary>
    public static class BrowserUtility
    {
        public static bool IsInSketchMode(Document document)
        {
            return document.IsInSketchMode;
        }

        public static bool IsInEditMode(Document document)
        {
            return document.IsInEditMode;
        }

        public static bool IsInGroupEditMode(Document document)
        {
            return document.IsInGroupEditMode;
        }

        public static bool IsInAssemblyEditMode(Document document)
        {
            return document.IsInAssemblyEditMode;
        }
    }

    public enum TaskDialogCommonButtons
    {
        None,
        Ok,
        Close,
    }

    public enum TaskDialogIcon
    {
        TaskDialogIconNone,
        TaskDialogIconWarning,
    }

    public enum TaskDialogCommandLinkId
    {
        CommandLink1,
        CommandLink2,
    }

    public enum TaskDialogResult
    {
        None,
        Cancel,
        Close,
        CommandLink1,
        CommandLink2,
    }

    /// <summary>
    /// The stand-in shows no dialog: it answers what the host side set for the next dialog, or
    /// Close, as when the user closes it without choosing.
    /// </summary>
    public class TaskDialog
    {
        /// <summary>
        /// Host side: the user's answer to the next dialog shown; each Show takes it and leaves Close.
        /// </summary>
        public static TaskDialogResult NextResult { get; set; } = TaskDialogResult.Close;

        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public bool TitleAutoPrefix { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string text)
        {
        }

        public TaskDialogResult Show()
        {
            TaskDialogResult result = NextResult;
            NextResult = TaskDialogResult.Close;
            return result;
        }
    }

    public enum ItemSelectionDialogResult
    {
        Confirmed,
        Canceled,
    }

    /// <summary>
    /// The stand-in shows no dialog: it answers what the host side set for the next dialog, or
    /// Canceled with the original colour, as when the user cancels it.
    /// </summary>
    public class ColorSelectionDialog
    {
        private Color m_selectedColor;

        /// <summary>
        /// Host side: the user's answer to the next dialog shown and the colour chosen in it; each
        /// Show takes them and leaves Canceled and no colour.
        /// </summary>
        public static ItemSelectionDialogResult NextResult { get; set; } = ItemSelectionDialogResult.Canceled;
        public static Color NextSelectedColor { get; set; }

        public Color OriginalColor { get; set; }

        public Color SelectedColor
        {
            get { return m_selectedColor ?? OriginalColor; }
        }

        public ItemSelectionDialogResult Show()
        {
            ItemSelectionDialogResult result = NextResult;
            m_selectedColor = NextSelectedColor;
            NextResult = ItemSelectionDialogResult.Canceled;
            NextSelectedColor = null;
            return result;
        }
    }
}
