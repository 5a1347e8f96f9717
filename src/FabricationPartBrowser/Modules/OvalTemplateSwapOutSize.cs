using Autodesk.Revit.DB.Fabrication;

namespace FabricationPartBrowser.Modules
{
    /// <summary>
    /// Oval template swap out size.
    /// </summary>
    public class OvalTemplateSwapOutSize : RectOrOvalTemplateSwapOutSize
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sizeMap">Size map.</param>
        /// <param name="index">Index of the size map in the current connector profile.</param>
        /// <param name="serviceName">Service name.</param>
        public OvalTemplateSwapOutSize(FabricationPartSizeMap sizeMap, int index, string serviceName) : base(sizeMap, index, serviceName, SwapOutTypeEnum.OvalTemplate)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sizeMap">Size map.</param>
        /// <param name="index">Index of the size map in the current connector profile.</param>
        /// <param name="info">Straight service and group information.</param>
        public OvalTemplateSwapOutSize(FabricationPartSizeMap sizeMap, int index, ServiceGroupStraightInfo info) : base(sizeMap, index, info, SwapOutTypeEnum.OvalTemplate)
        {
        }
    }
}
