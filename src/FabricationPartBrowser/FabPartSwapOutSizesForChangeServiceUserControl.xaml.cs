/*
 * Variant of the sizes swap-out control bound to the change-service sizes view model, replacing
 * the change-size DataContext set by the base constructor, so inherited handlers that read
 * DataContext use this model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using FabricationPartBrowser.ViewModels;

namespace FabricationPartBrowser
{
    /// <summary>
    /// Interaction logic for FabPartSwapOutSizesUserControl.xaml
    /// </summary>
    public class FabPartSwapOutSizesForChangeServiceUserControl : FabPartSwapOutSizesUserControl
    {
        public FabPartSwapOutSizesForChangeServiceUserControl()
        {
            InitializeComponent();
            this.DataContext = ViewModelStore.Instance.FabPartSwapOutSizesForChangeServiceViewModel;
        }
    }
}
