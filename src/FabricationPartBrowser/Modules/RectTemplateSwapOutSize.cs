using Autodesk.Revit.DB.Fabrication;

namespace FabricationPartBrowser.Modules
{
    /// <summary>
    /// Rectangular template swap out size.
    /// </summary>
    public class RectTemplateSwapOutSize : RectOrOvalTemplateSwapOutSize
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sizeMap">Size map.</param>
        /// <param name="index">Index of the size map in the current connector profile.</param>
        /// <param name="serviceName">Service name.</param>
        public RectTemplateSwapOutSize(FabricationPartSizeMap sizeMap, int index, string serviceName) : base(sizeMap, index, serviceName, SwapOutTypeEnum.RectTemplate)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sizeMap">Size map.</param>
        /// <param name="index">Index of the size map in the current connector profile.</param>
        /// <param name="info">Straight service and group information.</param>
        public RectTemplateSwapOutSize(FabricationPartSizeMap sizeMap, int index, ServiceGroupStraightInfo info) : base(sizeMap, index, info, SwapOutTypeEnum.RectTemplate)
        {
        }
    }
}
