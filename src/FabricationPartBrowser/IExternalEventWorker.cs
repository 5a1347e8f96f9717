using Autodesk.Revit.UI;

namespace FabricationPartBrowser
{
    /// <summary>
    /// External event worker interface.
    /// </summary>
    public interface IExternalEventWorker
    {
        /// <summary>
        /// Return name associated with the worker
        /// </summary>
        string GetName();

        /// <summary>
        /// Return a description of the worker
        /// </summary>
        string GetDescription();

        /// <summary>
        /// The body of the worker that will be configured into an external event handler and executed from the UI thread.
        /// </summary>
        /// <param name="revitApp">The Revit application instance.</param>
        void Execute(UIApplication revitApp);
    }
}
