/*
 * Chooses the orientation of a tree view's items panel: children of a TreeViewItem whose header is
 * a ServiceGroup are laid out horizontally, and children of any other TreeViewItem are laid out
 * vertically.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Fabrication;

namespace FabSettings
{

    [ValueConversion(typeof(ItemsPresenter), typeof(Orientation))]
    public class ItemsPanelOrientationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ItemsPresenter itemsPres
                = value as ItemsPresenter;

            // Binding.DoNothing leaves the target's current value in place, so inputs that are not
            // an ItemsPresenter inside a TreeViewItem template leave the orientation unchanged.
            if (null == itemsPres)
            {
                // no opinion
                return Binding.DoNothing;
            }

            TreeViewItem tvi
                = itemsPres.TemplatedParent
                    as TreeViewItem;

            if (null == tvi)
            {
                // no opinion                
                return Binding.DoNothing;
            }

            ServiceGroup sg = tvi.Header as ServiceGroup;
            if(null != sg)
            {
                return Orientation.Horizontal;
            }

            return Orientation.Vertical;            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one way only.
            throw new NotSupportedException("Cannot convert back.");
        }
    }
}
