/*
 * Toggle button subclass that adds no behavior to ToggleButton.
 */
namespace FabricationPartBrowser.Views.Controls
{
    using System.Windows.Controls.Primitives;

    public class MPRToggleButton : ToggleButton
    {
    }
}
