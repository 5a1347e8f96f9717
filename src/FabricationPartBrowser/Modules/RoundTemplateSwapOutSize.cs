using Autodesk.Revit.DB.Fabrication;

namespace FabricationPartBrowser.Modules
{
    /// <summary>
    /// Round template swap out size.
    /// </summary>
    public class RoundTemplateSwapOutSize : SwapOutSizeBase
    {
        /// <summary>
        /// Mapped diameter.
        /// </summary>
        public string MappedDiameter
        {
            get
            {
                if (m_sizeMap == null) return string.Empty;

                return GetStringFromNumber(m_sizeMap.MappedWidthDiameter);
            }
            set
            {
                //Convert to double
                double val = GetNumberFromString(value);

                // The null check sits here rather than around the parse, so the text is converted
                // even when there is no size map, and then discarded.
                if (m_sizeMap != null && !FabPartUtility.AlmostEqual(val, m_sizeMap.MappedWidthDiameter))
                {
                    // Zero, negative or unparsable input is dropped without a message, so the
                    // mapped diameter stays positive.
                    if (val > 0)
                    {
                        //Set value and notify
                        m_sizeMap.MappedWidthDiameter = val;
                        NotifyPropertyChanged(nameof(MappedDiameter));

                        // Pushes the new diameter to the native mappings only after a real,
                        // positive change.
                        UpdateNativeMappings();
                    }
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sizeMap">Size map.</param>
        /// <param name="index">Index of the size map in the current connector profile.</param>
        /// <param name="serviceName">Service name.</param>
        public RoundTemplateSwapOutSize(FabricationPartSizeMap sizeMap, int index, string serviceName) : base(sizeMap, SwapOutTypeEnum.RoundTemplate, index, serviceName)
        {
            CommonInit(sizeMap);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sizeMap">Size map.</param>
        /// <param name="index">Index of the size map in the current connector profile.</param>
        /// <param name="info">Straight service and group information.</param>
        public RoundTemplateSwapOutSize(FabricationPartSizeMap sizeMap, int index, ServiceGroupStraightInfo info) : base(sizeMap, SwapOutTypeEnum.RoundTemplate, index, info)
        {
            CommonInit(sizeMap);
        }

        private void CommonInit(FabricationPartSizeMap sizeMap)
        {
            // Starts the mapped diameter at the part's own diameter; the value is usually almost
            // equal already, so nothing is notified or pushed.
            MappedDiameter = GetStringFromNumber(sizeMap.WidthDiameter);
        }
    }
}
