using Autodesk.Revit.DB;

namespace FabricationPartBrowser.Modules
{
    /// <summary>
    /// Straight, service, and group information for sizing swap out.
    /// </summary>
    public class ServiceGroupStraightInfo
    {
        ///<inheritdoc/>
        public bool IsProductList { get; set; }

        ///<inheritdoc/>
        public int ServiceId { get; set; } = -1;

        ///<inheritdoc/>
        public int GroupIndex { get; set; } = -1;

        ///<inheritdoc/>
        public ConnectorProfileType ProfileType { get; set; } = ConnectorProfileType.Invalid;
    }
}
