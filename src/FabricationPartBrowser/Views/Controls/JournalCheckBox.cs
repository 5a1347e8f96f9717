using System.Windows.Controls;

namespace FabricationPartBrowser.Views.Controls
{
    /// <summary>
    /// Custom check box used for the journaling checkboxes.  It's needed so that we can style
    /// it in the app.xaml independantly of the size checkboxes.
    /// </summary>
    public class JournalCheckBox : CheckBox
    {
    }
}
