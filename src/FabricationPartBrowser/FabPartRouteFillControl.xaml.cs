/*
 * Code-behind for the route-and-fill panel, which shows one fixed service and lists the
 * fabrication part types found in route solutions, each with a checkbox and usage counts.
 * InitControls resets the panel and fills the service box. AddPartsToListView then builds the rows
 * from the part type ids and their total counts. UpdatePartsInListView refreshes counts, tick
 * state, checkbox state and marker visibility on those rows, so it must come after
 * AddPartsToListView. Checkbox toggles and row hovers go to FabPartOperation as tick, untick and
 * highlight calls, and the two columns keep their width ratio when the list resizes.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI;

namespace FabricationPartBrowser
{
    /// <summary>
    /// Interaction logic for FabPartRouteFillControl.xaml
    /// </summary>
    public partial class FabPartRouteFillControl : UserControl, INotifyPropertyChanged
    {
        Document m_doc;
        /// <summary>
        /// The collection bound as the list's ItemsSource. CleanUp disposes the part type in each
        /// entry.
        /// </summary>
        ObservableCollection<Fabrication.FabricationPartTypeInfo> m_partTypesInSolutions { get; set; }
        /// <summary>
        /// -1 means no service has been given yet.
        /// </summary>
        int m_serviceId = -1;
        /// <summary>
        /// Total solution count from the last AddPartsToListView. A part type whose total count
        /// equals it appears in every solution.
        /// </summary>
        int m_numberOfSolutions;
        /// <summary>
        /// Widths stored by the column-0 watcher, which SizeChanged uses as a ratio. Both start at
        /// 0, so a resize before the watcher runs leaves the columns alone.
        /// </summary>
        double m_col0Width;
        double m_col1Width;
        /// <summary>
        /// Keeps the column-0 width handler from being attached more than once.
        /// </summary>
        bool m_watchingCol0Width;
        /// <summary>
        /// Rows gathered by ListViewItem_Loaded and emptied by CleanUp.
        /// </summary>
        Collection<ListViewItem> m_ListViewItems = new Collection<ListViewItem>();

        public FabPartRouteFillControl()
        {
            InitializeComponent();
            m_doc = null;
            m_serviceId = -1;
            m_partTypesInSolutions = new ObservableCollection<Fabrication.FabricationPartTypeInfo>();
        }

        public void InitControls(Document doc, FabricationPartBrowserChangedEventArgs args)
        {
            // clean up old data first
            CleanUp();
            // CleanUp has just set m_doc to null, so a null doc leaves the panel empty and returns
            // below.
            if (null != doc)
            {
                m_doc = doc; 
            }

            if (null == m_doc)
            {
                return;
            }

            // args.ServiceId picks the single service that InitServiceComboBox shows.
            m_serviceId = args.ServiceId;
            InitServiceComboBox();
            ServiceComboBox.Visibility = Visibility.Visible;
        }

        public void CleanUp()
        {
            // Each Service entry is cleaned up before the items are removed.
            if (null != ServiceComboBox && null != ServiceComboBox.Items)
            {
                foreach (Fabrication.Service service in ServiceComboBox.Items)
                {
                    service.CleanUp();
                }

                ServiceComboBox.Items.Clear();
            }

            if (null != RouteSoutionPartTypesListView && null != RouteSoutionPartTypesListView.ItemsSource)
            {
                // Disposes the part type of each bound row, then unbinds the list.
                foreach (Fabrication.FabricationPartTypeInfo typeInfo in RouteSoutionPartTypesListView.ItemsSource)
                {
                    typeInfo.fabPartType.Dispose();
                }

                RouteSoutionPartTypesListView.ItemsSource = null;
            }

            if (null != m_partTypesInSolutions)
            {
                foreach (Fabrication.FabricationPartTypeInfo typeInfo in m_partTypesInSolutions)
                {
                    typeInfo.fabPartType.Dispose();
                }

                m_partTypesInSolutions.Clear();
            }

            m_ListViewItems.Clear();
            // After this, InitControls needs a document again before the list can be filled.
            m_doc = null;
        }
        private void InitServiceComboBox()
        {
            ServiceComboBox.Visibility = Visibility.Visible;
            // If there is no configuration or no service with m_serviceId, the box is left empty
            // but visible.
            FabricationConfiguration fabricationConfig = FabricationConfiguration.GetFabricationConfiguration(m_doc);
            if (null != fabricationConfig)
            {
                FabricationService service = fabricationConfig.GetService(m_serviceId);
                if (null != service)
                {
                    ServiceComboBox.Items.Clear();
                    // A single entry, selected and disabled, so the service is shown but can't be
                    // changed.
                    ServiceComboBox.Items.Add(new Fabrication.Service(service.ServiceId, service.Name, true));
                    ServiceComboBox.SelectedIndex = 0;
                    ServiceComboBox.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Returns the number of rows built, or 0 when the backing collection is null.
        /// </summary>
        public int AddPartsToListView(FabricationPartBrowserChangedEventArgs args)
        {
            if (null == m_partTypesInSolutions)
            {
                return 0;
            }

            ISet<ElementId> partTypeIds = args.GetFabricationPartTypeIds();
            IDictionary<ElementId, int> typesCount = args.GetAllSolutionsPartsTypeCounts();

            // Stored so UpdatePartsInListView can spot part types that occur in every solution.
            m_numberOfSolutions = args.NumberOfSolutions;

            m_partTypesInSolutions.Clear();
            if (null != partTypeIds)
            {
                foreach (ElementId id in partTypeIds)
                {
                    // Needs m_doc from InitControls. Ids that don't resolve to a
                    // FabricationPartType are skipped, so the result can be smaller than
                    // partTypeIds.
                    var partType = m_doc.GetElement(id) as FabricationPartType;
                    if (null != partType)
                    {
                        Fabrication.FabricationPartTypeInfo typeInfo = new Fabrication.FabricationPartTypeInfo(partType);
                        // An id with no entry in the total counts gets 0.
                        if (typesCount.ContainsKey(id))
                        {
                            typeInfo.NumberUsedInTotalSolutions = typesCount[id];
                        }
                        else
                        {
                            typeInfo.NumberUsedInTotalSolutions = 0;
                        }

                        m_partTypesInSolutions.Add(typeInfo);
                    }
                }
            }

            // Binds the same collection instance that was just cleared and refilled.
            RouteSoutionPartTypesListView.ItemsSource = m_partTypesInSolutions;
            return m_partTypesInSolutions.Count;
        }

        /// <summary>
        /// Updates only the rows already built and adds none. Counts come from the filtered
        /// solutions, the marker shows when the type is in the current solution, and the tick comes
        /// from the required set before the overrides below.
        /// </summary>
        public int UpdatePartsInListView(FabricationPartBrowserChangedEventArgs args)
        {
            ISet<ElementId> requiredPartTypeIds = args.GetRequiredFabricationPartTypeIds();
            ISet<ElementId> currentSolutionPartTypeIds = args.GetCurrentSolutionPartTypeIds();
            IDictionary<ElementId, int> numOfTypesInSolutions = args.GetFilteredSolutionsPartsTypeCounts();

            if (null == m_partTypesInSolutions)
            {
                return 0;
            }

            foreach (Fabrication.FabricationPartTypeInfo typeInfo in m_partTypesInSolutions)
            {
                FabricationPartType partType = typeInfo.fabPartType;
                if (null != partType)
                {
                    // Rebuilds an ElementId from the int TypeId so it can be looked up in the
                    // id-keyed sets and map.
                    ElementId id = new ElementId(typeInfo.TypeId);

                    if (numOfTypesInSolutions.ContainsKey(id))
                    {
                        typeInfo.NumberUsedInSolutions = numOfTypesInSolutions[id];
                    }
                    else
                    {
                        typeInfo.NumberUsedInSolutions = 0;
                    }


                    if (currentSolutionPartTypeIds.Contains(id))
                    {
                        typeInfo.IsPartBlobVisible = Visibility.Visible;
                    }
                    else
                    {
                        typeInfo.IsPartBlobVisible = Visibility.Hidden;
                    }

                    typeInfo.IsPartTicked = requiredPartTypeIds.Contains(id);
                    // The total-count test wins over the filtered one. With 4 solutions, a type
                    // used in all 4 is ticked, locked and shown. A type used in 2 with a filtered
                    // count of 0 is unticked and its checkbox hidden. Otherwise it keeps the
                    // required tick and stays editable.
                    if (typeInfo.NumberUsedInTotalSolutions == m_numberOfSolutions)
                    {
                        // the part falls into every solution, no need to switch off
                        typeInfo.IsPartTicked = true;
                        typeInfo.EnableCheckBox = false;
                        typeInfo.ShowCheckBox = Visibility.Visible;
                    }
                    else if (typeInfo.NumberUsedInSolutions == 0)
                    {
                        // the part does not fall into any solutions kept
                        typeInfo.IsPartTicked = false;
                        typeInfo.EnableCheckBox = false;
                        typeInfo.ShowCheckBox = Visibility.Hidden;
                    }
                    else
                    {
                        typeInfo.ShowCheckBox = Visibility.Visible;
                        typeInfo.EnableCheckBox = true;
                    }
                }
            }

            return m_partTypesInSolutions.Count;
        }

        private void ListViewItem_Loaded(object sender, RoutedEventArgs e)
        {
            ListViewItem lvli = sender as ListViewItem;
            if (null != lvli)
            {
                m_ListViewItems.Add(lvli);
                Fabrication.FabricationPartTypeInfo info = lvli.Content as Fabrication.FabricationPartTypeInfo;
                if (null != info)
                {
                    // The first CheckBox in the row's visual tree is taken as the row's checkbox.
                    CheckBox chkBox = FabPartUtility.FindFirstElementInVisualTree<CheckBox>(lvli);
                    if (null != chkBox)
                    {
                        // The part before any earlier suffix is kept, so a row loaded again
                        // still gets one suffix.
                        string name = chkBox.Name.Split('_')[0];
                        // A checkbox named X in the row for type 42 becomes X_42.
                        name += "_" + info.TypeId;
                        chkBox.Name = name;
                    }
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void partInUse_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (null != checkBox)
            {
                // The cast expects Tag to hold the type id as a boxed int.
                int typeId = (int)checkBox.Tag;
                FabPartOperation.OnRouteFillTickPartType(typeId);
            }
        }

        private void partInUse_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (null != checkBox)
            {
                int typeId = (int)checkBox.Tag;
                FabPartOperation.OnRouteFillUntickPartType(typeId);
            }
        }

        private void RouteFillControl_MouseLeave(object sender, MouseEventArgs e)
        {
            FabPartOperation.OnRouteAndFillMouseLeave();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ListViewItem_OnMouseEnterHandler(object sender, MouseEventArgs e)
        {
            ListViewItem listViewItem = sender as ListViewItem;
            if (null != listViewItem)
            {
                Fabrication.FabricationPartTypeInfo partTypeInfo = listViewItem.Content as Fabrication.FabricationPartTypeInfo;
                if (null != partTypeInfo)
                {
                    // Hovering a row highlights its part type, and leaving the row sends -1 to
                    // clear the highlight.
                    FabPartOperation.OnRouteFillPartTypeSelectionChanged(partTypeInfo.TypeId);
                }
            }
        }

        private void ListViewItem_OnMouseLeaveHandler(object sender, MouseEventArgs e)
        {
            ListViewItem listViewItem = sender as ListViewItem;
            if (null != listViewItem)
            {
                int typeId = -1; // leave it empty 
                FabPartOperation.OnRouteFillPartTypeSelectionChanged(typeId);
            }
        }

        private void RouteSoutionPartTypesListView_Loaded(object sender, RoutedEventArgs e)
        {
            ListView lv = sender as ListView;
            if (null == lv)
            {
                return;
            }

            GridView view = lv.View as GridView;
            if (null == view || view.Columns.Count < 2)
            {
                return;
            }

            // Loaded comes again each time the panel is shown; column 0 is watched only once.
            if (m_watchingCol0Width)
            {
                return;
            }
            m_watchingCol0Width = true;

            GridViewColumn col0 = view.Columns[0];
            GridViewColumn col1 = view.Columns[1];
            ((INotifyPropertyChanged)col0).PropertyChanged += (sender1, e1) =>
            {
                if ("ActualWidth" == e1.PropertyName)
                {
                    // Column 1 gets whatever working width column 0 leaves. With a width of 300
                    // and column 0 at 80, column 1 becomes 220. If column 0 reaches 300 or more,
                    // column 1 is set to 1 and column 0 is cut back to 299.
                    double width = FabPartUtility.GetListViewWorkingWidth(
                        RouteSoutionPartTypesListView);

                    // adjust the part name column to reflect the change in checkbox column
                    m_col0Width = col0.ActualWidth;
                    m_col1Width = width - m_col0Width;
                    if (FabPartUtility.AlmostZero(m_col1Width) || m_col1Width < 0.0)
                    {
                        m_col1Width = 1.0;
                        m_col0Width = width - 1.0;
                        col0.Width = m_col0Width;
                    }

                    // set column 1
                    col1.Width = m_col1Width;
                }
            };
        }

        private void RouteSoutionPartTypesListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView lv = sender as ListView;
            GridView view = lv.View as GridView;
            double totalColumnWidth = m_col0Width + m_col1Width;
            // Skipped until the watcher has stored widths, which also avoids dividing by zero.
            if (!FabPartUtility.AlmostZero(totalColumnWidth))
            {
                // Keeps the stored ratio. Stored widths of 80 and 220 on a new working width of
                // 400 give 106.7 and 293.3.
                double factor0 = m_col0Width / totalColumnWidth;
                double factor1 = m_col1Width / totalColumnWidth;
                double width = FabPartUtility.GetListViewWorkingWidth(
                    RouteSoutionPartTypesListView);

                // A negative working width leaves the columns unchanged.
                if (width >= 0.0)
                {
                    view.Columns[0].Width = width * factor0;
                    view.Columns[1].Width = width * factor1;
                }
            }

            // Marks the size change as handled so it goes no further up the tree.
            e.Handled = true;
        }
    }
}
