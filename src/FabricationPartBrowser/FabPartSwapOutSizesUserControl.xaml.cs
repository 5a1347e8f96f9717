namespace FabricationPartBrowser
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using FabricationPartBrowser.ViewModels;

    /// <summary>
    /// Interaction logic for FabPartSwapOutSizesUserControl.xaml
    /// </summary>
    public partial class FabPartSwapOutSizesUserControl : UserControl
    {
        public FabPartSwapOutSizesUserControl()
        {
            InitializeComponent();
            this.DataContext = ViewModelStore.Instance.FabPartSwapOutSizesForChangeSizeViewModel;
        }

        /// <summary>
        /// Perform the appropriate action when the size of the list view changes.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event's arguments.</param>
        private void SwapOutSizesListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            var gridView = listView.View as GridView;

            // Until the first column has been dragged both stored widths are zero, so a 33/67
            // split is used; after a drag the split keeps the proportions the user left, e.g. 100
            // and 300 give 0.25 and 0.75.
            var totalColWidth = m_col0Width + m_col1Width;
            var ratio0 = 0.33;
            var ratio1 = 0.67;
            if (!FabPartUtility.AlmostZero(totalColWidth))
            {
                ratio0 = m_col0Width / totalColWidth;
                ratio1 = m_col1Width / totalColWidth;
            }

            // A negative working width is skipped, so the columns keep their last widths instead
            // of being given negative values.
            double workingWidth = FabPartUtility.GetListViewWorkingWidth(this.SwapOutSizesListView);
            if (workingWidth >= 0.0)
            {
                gridView.Columns[0].Width = workingWidth * ratio0;
                gridView.Columns[1].Width = workingWidth * ratio1;
            }

            // Marking the event handled keeps the resize from bubbling to parent elements.
            e.Handled = true;
        }

        private void SwapOutSizesListViewItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((FabPartSwapOutSizesViewModel)DataContext).OnMouseEnterListViewItemCommand.Execute(sender);
        }

        private void ExpanderHeader_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((FabPartSwapOutSizesViewModel)DataContext).OnMouseEnterExpanderCommand.Execute(sender);
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ((FabPartSwapOutSizesViewModel)DataContext).OnTextBoxKeyDownCommand.Execute(sender);
        }

        /// <summary>
        /// Stretch the content presenter that hosts the cell's border.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event's arguments.</param>
        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
            var border = sender as Border;
            if (border == null)
            {
                return;
            }

            var presenter = border.TemplatedParent as ContentPresenter;
            if (presenter == null)
            {
                return;
            }

            // Stretching the presenter lets the cell content fill the whole column width instead
            // of sizing to its content.
            presenter.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        /// <summary>
        /// Keep the second column filling the remaining width when the first column is resized.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event's arguments.</param>
        private void SwapOutSizesListView_Loaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;
            if (listView == null)
            {
                return;
            }

            var gridView = listView.View as GridView;
            // The handler indexes columns 0 and 1, so views with fewer columns are left alone.
            if (gridView == null || gridView.Columns.Count < 2)
            {
                return;
            }

            // Loaded comes again each time the list is shown; column 0 is watched only once.
            if (m_watchingCol0Width)
            {
                return;
            }
            m_watchingCol0Width = true;

            var col0 = gridView.Columns[0];
            var col1 = gridView.Columns[1];
            ((INotifyPropertyChanged)col0).PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == "ActualWidth")
                {
                    double workingWidth = FabPartUtility.GetListViewWorkingWidth(this.SwapOutSizesListView);
                    m_col0Width = col0.ActualWidth;
                    // The second column takes whatever the first leaves of the working width, and
                    // both values are stored so later resizes keep this split.
                    m_col1Width = workingWidth - m_col0Width;
                    // If the first column is dragged past the edge, the second is held at one unit
                    // and the first is clamped back, e.g. a working width of 400 gives 399 and 1.
                    if (FabPartUtility.AlmostZero(m_col1Width) || m_col1Width < 0.0)
                    {
                        m_col1Width = 1.0;
                        m_col0Width = workingWidth - 1.0;
                        col0.Width = m_col0Width;
                    }
                    col1.Width = m_col1Width;
                }
            };
        }

        private double m_col0Width;
        private double m_col1Width;
        private bool m_watchingCol0Width;
    }
}
