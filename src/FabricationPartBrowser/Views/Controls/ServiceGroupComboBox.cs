using System.Windows;
using System.Windows.Controls;

namespace FabricationPartBrowser.Views.Controls
{
    /// <summary>
    /// Custom combobox used to display the service groups.
    /// </summary>
    public class ServiceGroupComboBox : ComboBox
    {
    }
}
