using Autodesk.Revit.DB;
using FabricationPartBrowser.Properties;

namespace FabricationPartBrowser.Modules
{
    #region Shape Mapping

    /// <summary>
    /// A shape mapping object for group mapping.
    /// </summary>
    public abstract class SwapOutShape : SwapOutBase
    {
        /// <summary>
        /// The old shape.
        /// </summary>
        public ConnectorProfileType ProfileType { get; set; }

        /// <summary>
        /// The new shape.
        /// </summary>
        public ConnectorProfileType NewProfileType { get; set; }

		/// <summary>
		/// The profile string.
		/// </summary>
		public override string ProfileString
		{
			// This names the old shape, not the new one, so sorting groups mappings by the shape
			// being replaced.
			get { return GetProfileTypeName(ProfileType); }
		}

        /// <summary>
        /// Depth or width?
        /// </summary>
        public string DisplayDim1
        {
            get
            {
                // The first dimension label follows the new shape, because the entered sizes
                // describe the target profile. Any other profile type gives no label.
                switch (NewProfileType)
                {
                    case ConnectorProfileType.Oval:
                        return Resources.StringMajor;
                    case ConnectorProfileType.Rectangular:
                        return Resources.StringWidth;
                    case ConnectorProfileType.Round:
                        return Resources.StringDiameter;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Depth or width?
        /// </summary>
        public string DisplayDim2
        {
            get
            {
                // Round gives an empty second label, the same as an unlisted profile, because a
                // round size has only a diameter.
                switch (NewProfileType)
                {
                    case ConnectorProfileType.Round:
                        return string.Empty;
                    case ConnectorProfileType.Rectangular:
                        return Resources.StringDepth;
                    case ConnectorProfileType.Oval:
                        return Resources.StringMinor;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Initializes an instance of SwapOutShape.
        /// </summary>
        /// <param name="serviceId">The service id for the group.</param>
		/// <param name="serviceName">The name of the service.</param>
		/// <param name="profileType">The old shape.</param>
        /// <param name="newProfileType">The new shape.</param>
		protected SwapOutShape(int serviceId, string serviceName, ConnectorProfileType profileType, ConnectorProfileType newProfileType) : base(serviceId, serviceName)
		{
            // No check ties the pair to the derived type. Round-to-round fixes both shapes as
            // Round. The conversions to or from Round fix one side and pass an empty service name.
            ProfileType = profileType;
            NewProfileType = newProfileType;
		}

        /// <summary>
        /// A helper to determine if we are a group switchout.
        /// </summary>
        public override bool IsGroupHelper
        {
            // Shape mappings always apply to a group. SwapOutSizeBase always returns false here.
            get { return true; }
        }
    }

    /// <summary>
    /// A shape mapping for Rectangular or Oval to the same shape.
    /// </summary>
    public class SwapOutRectOrOvalShape : SwapOutShape
    {
        /// <summary>
        /// Initializes an instance of SwapOutRectOrOvalShape.
        /// </summary>
        /// <param name="serviceId">The service id for the group.</param>
		/// <param name="serviceName">The name of the service.</param>
		/// <param name="oldProfileType">The old shape.</param>
        /// <param name="newProfileType">The new shape.</param>
        public SwapOutRectOrOvalShape(int serviceId, string serviceName, ConnectorProfileType oldProfileType, ConnectorProfileType newProfileType) : base(serviceId, serviceName, oldProfileType, newProfileType)
		{
		}
    }

    /// <summary>
    /// A shape mapping for Round to Round.
    /// </summary>
    public class SwapOutRoundShape : SwapOutShape
    {
        /// <summary>
        /// Initializes an instance of SwapOutRoundShape.
        /// </summary>
        /// <param name="serviceId">The service id for the group.</param>
		/// <param name="serviceName">The name of the service.</param>
        public SwapOutRoundShape(int serviceId, string serviceName) : base(serviceId, serviceName, ConnectorProfileType.Round, ConnectorProfileType.Round)
		{
		}
    }

    /// <summary>
    /// A shape mapping for Rectangular or Oval to Round.
    /// </summary>
    public class SwapOutRectOrOvalToRoundShape : SwapOutShape
    {
        /// <summary>
        /// Initializes an instance of SwapOutRectOrOvalToRoundShape.
        /// </summary>
        /// <param name="serviceId">The service id for the group.</param>
        /// <param name="oldProfile">The old shape.</param>
        public SwapOutRectOrOvalToRoundShape(int serviceId, ConnectorProfileType oldProfile) : base(serviceId, string.Empty, oldProfile, ConnectorProfileType.Round)
		{
		}
    }

    /// <summary>
    /// A shape mapping for Round to Rectangular or Oval.
    /// </summary>
    public class SwapOutRoundToRectOrOvalShape : SwapOutShape
    {
        /// <summary>
        /// Initializes an instance of SwapOutRoundToRectOrOvalShape.
        /// </summary>
        /// <param name="serviceId">The service id for the group.</param>
        /// <param name="newProfile">The new shape.</param>
        public SwapOutRoundToRectOrOvalShape(int serviceId, ConnectorProfileType newProfile) : base(serviceId, string.Empty, ConnectorProfileType.Round, newProfile)
		{
		}
    }

    #endregion
}
