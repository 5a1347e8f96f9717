using Autodesk.Revit.DB.Fabrication;

namespace FabricationPartBrowser.Modules
{
    /// <summary>
    /// Shared base for rectangular and oval templates, which both map a width and a depth rather
    /// than a single diameter.
    /// </summary>
    public abstract class RectOrOvalTemplateSwapOutSize : SwapOutSizeBase
    {
        ///<inheritdoc/>
        public string JournalControlName2
        {
            get
            {
                return $"SwapOutSizeControl2_{m_index}";
            }
        }

        /// <summary>
        /// Mapped width.
        /// </summary>
        public string MappedWidth
        {
            get
            {
                if (m_sizeMap == null) return string.Empty;

                return GetStringFromNumber(m_sizeMap.MappedWidthDiameter);
            }
            set
            {
                if (m_sizeMap != null)
                {
                    //Convert to double
                    double val = GetNumberFromString(value);

                    // Only a real change is stored, so re-entering the same text does not notify
                    // or push the mappings again.
                    if (!FabPartUtility.AlmostEqual(val, m_sizeMap.MappedWidthDiameter))
                    {
                        // Zero, negative or unparsable input is dropped without a message, so the
                        // stored width keeps its last positive value.
                        if (val > 0)
                        {
                            //Set value and notify
                            m_sizeMap.MappedWidthDiameter = val;
                            NotifyPropertyChanged(nameof(MappedWidth));

                            // Runs after the notify, so bindings see the new width before the
                            // native mappings are updated.
                            UpdateNativeMappings();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mapped height.
        /// </summary>
        public string MappedDepth
        {
            get
            {
                if (m_sizeMap == null) return string.Empty;

                return GetStringFromNumber(m_sizeMap.MappedDepth);
            }
            set
            {
                if (m_sizeMap != null)
                {
                    //Convert to double
                    double val = GetNumberFromString(value);

                    if (m_sizeMap != null && !FabPartUtility.AlmostEqual(val, m_sizeMap.MappedDepth))
                    {
                        // Non-positive depths are ignored in the same way as widths, so a depth of
                        // zero can never be stored.
                        if (val > 0)
                        {
                            //Set value and notify
                            m_sizeMap.MappedDepth = val;
                            NotifyPropertyChanged(nameof(MappedDepth));

                            UpdateNativeMappings();
                        }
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
        /// <param name="swapOutType">The type of swap out size.</param>
        protected RectOrOvalTemplateSwapOutSize(FabricationPartSizeMap sizeMap, int index, string serviceName, SwapOutTypeEnum swapOutType) : base(sizeMap, swapOutType, index, serviceName)
        {
            CommonInit(sizeMap);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sizeMap">Size map.</param>
        /// <param name="index">Index of the size map in the current connector profile.</param>
        /// <param name="info">Straight service and group information.</param>
        /// <param name="swapOutType">The type of swap out size.</param>
        protected RectOrOvalTemplateSwapOutSize(FabricationPartSizeMap sizeMap, int index, ServiceGroupStraightInfo info, SwapOutTypeEnum swapOutType) : base(sizeMap, swapOutType, index, info)
        {
            CommonInit(sizeMap);
        }

        /// <summary>
        /// Runs during construction, so the mapped sizes start equal to the part's own sizes;
        /// because the setters skip values already almost equal, this may not notify or update
        /// native mappings at all.
        /// </summary>
        private void CommonInit(FabricationPartSizeMap sizeMap)
        {
            MappedWidth = GetStringFromNumber(sizeMap.WidthDiameter);

            // A zero depth is copied from the mapped width so the depth stays positive; the depth
            // setter ignores zero and negative values.
            if (FabPartUtility.AlmostZero(sizeMap.Depth))
            {
                // Reads back through the getter, so the depth takes the width as formatted by
                // GetStringFromNumber rather than the raw number.
                MappedDepth = MappedWidth;
            }
            else
            {
                MappedDepth = GetStringFromNumber(sizeMap.Depth);
            }
        }
    }
}
