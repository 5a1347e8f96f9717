using Autodesk.Revit.DB;

namespace FabricationPartBrowser
{
    /// <summary>
    /// Specifying what we last hovered over so that we don't need to
    /// update it repeatedly if simply hovering back and forth rapidly
    /// between elements of the same type, service, and profile.
    /// </summary>
    public class MouseOverInfo
    {
        /// <summary>
        /// The enum default is Invalid, which is never stored by the setters, so the first call to
        /// any NeedsUpdate returns true.
        /// </summary>
        public MouseOverType Type { get; set; }
        public ConnectorProfileType Shape { get; set; } = ConnectorProfileType.Invalid;
        public int ServiceId { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int PartTypeId { get; set; }

        public enum MouseOverType
        {
            Invalid,
            Service,
            Shape,
            Size,
            PartType
        }

        /// <summary>
        /// The setters leave the fields of other kinds stale. This is harmless because every
        /// comparison first requires a matching Type.
        /// </summary>
        private void SetService(int serviceId)
        {
            ServiceId = serviceId;
            Type = MouseOverType.Service;
        }

        private void SetShape(int serviceId, ConnectorProfileType shape)
        {
            Shape = shape;
            ServiceId = serviceId;
            Type = MouseOverType.Shape;
        }

        private void SetSize(int serviceId, ConnectorProfileType shape, double width, double height)
        {
            ServiceId = serviceId;
            Shape = shape;
            Width = width;
            Height = height;
            Type = MouseOverType.Size;
        }

        private void SetPartType(int partTypeId)
        {
            PartTypeId = partTypeId;
            Type = MouseOverType.PartType;
        }

        /// <summary>
        /// Determines whether or not the given input parameters signify any change in hover and
        /// thus, whether we need to update and what the last info was.
        /// </summary>
        public bool NeedsUpdate(int serviceId)
        {
            if (MouseOverType.Service == Type &&
                serviceId == ServiceId)
            {
                return false;
            }
            
            SetService(serviceId);
            return true;
            
        }

        public bool NeedsUpdate(int serviceId, ConnectorProfileType shape)
        {
            if (MouseOverType.Shape == Type &&
                shape == Shape &&
                serviceId == ServiceId)
            {
                return false;
            }
            
            SetShape(serviceId, shape);
            return true;
        }

        /// <summary>
        /// Ids and shape must match exactly, while width and height only need to be almost equal.
        /// </summary>
        public bool NeedsUpdate(int serviceId, ConnectorProfileType shape, double width, double height)
        {
            if (MouseOverType.Size == Type &&
                serviceId == ServiceId &&
                shape == Shape &&
                FabPartUtility.AlmostEqual(width, Width) &&
                FabPartUtility.AlmostEqual(height, Height))
            {
                return false;
            }
            
            SetSize(serviceId, shape, width, height);
            return true;
        }

        public bool NeedsUpdatePartType(int partTypeId)
        {
            if (MouseOverType.PartType == Type &&
                PartTypeId == partTypeId)
            {
                return false;
            }

            SetPartType(partTypeId);
            return true;
        }
    }
}
