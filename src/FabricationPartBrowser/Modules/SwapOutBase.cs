using System;
using Autodesk.Revit.DB;
using FabricationPartBrowser.Properties;

namespace FabricationPartBrowser.Modules
{
    /// <summary>
    /// A swap out object.
    /// </summary>
    public abstract class SwapOutBase
    {
        /// <summary>
        /// The id of the service for this type.
        /// </summary>
        public int ServiceId { get; private set; }

		/// <summary>
		/// The name of the service.
		/// </summary>
		public string ServiceName { get; private set; }

        /// <summary>
        /// Initializes an instance of SwapOutBase.
        /// </summary>
        /// <param name="serviceId">The part type service ID.</param>
		/// <param name="serviceName">The part type service name.</param>
		protected SwapOutBase(int serviceId, string serviceName)
        {
            ServiceId = serviceId;
			ServiceName = serviceName;
        }

        /// <summary>
        /// The width/diamter.
        /// </summary>
        public virtual double WidthOrDiameter { get { return Double.MaxValue; } }

        /// <summary>
        /// The depth.
        /// </summary>
        public virtual double Depth { get { return Double.MaxValue; } }

        /// <summary>
        /// The profile string for sorting.
        /// </summary>
        public abstract string ProfileString { get; }

		/// <summary>
		/// Converts the profile type into the appropriate string.
		/// </summary>
		/// <param name="profileType">The profile type.</param>
		/// <returns>The string for that profile type.</returns>
		public string GetProfileTypeName(ConnectorProfileType profileType)
		{
			// Only Oval, Rectangular and Round have names. Any other profile type returns an empty
			// string. ProfileString is used for sorting, so such entries all get the same empty
			// sort key.
			string name = String.Empty;
			// The names come from localized resources, so the sort order of profiles can change
			// with the UI culture.
			switch (profileType)
			{
				case ConnectorProfileType.Oval:
					name = Resources.StringOval;
					break;
				case ConnectorProfileType.Rectangular:
					name = Resources.StringRectangular;
					break;
				case ConnectorProfileType.Round:
					name = Resources.StringRound;
					break;
			}
			return name;
		}

        /// <summary>
        /// A helper to determine if we are a group switchout.
        /// </summary>
        public abstract bool IsGroupHelper { get; }
    }
}
