using System.Windows.Controls;

namespace FabricationPartBrowser.Views.Controls
{
    /// <summary>
    /// Custom combo box.
    /// </summary>
    public class IgnoreComboBox : ComboBox
    {
    }
}
