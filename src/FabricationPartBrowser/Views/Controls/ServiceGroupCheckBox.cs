using System.Windows.Controls;

namespace FabricationPartBrowser.Views.Controls
{
    /// <summary>
    /// Custom check box -- for styling.
    /// </summary>
    public class ServiceGroupCheckBox : CheckBox
    {
    }
}
