using Autodesk.Revit.DB;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace FabricationPartBrowser
{
    /// <summary>
    /// Shared helpers for the browser: tolerance comparisons, bitmap conversion, part-type lookup
    /// and visual-tree searches.
    /// </summary>
    public static class FabPartUtility
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        // Decide whether the number is close enough to zero to consider it as practical zero
        private static readonly double m_eps = 1.0e-9;

        internal static FabPartBrowserUserControl FabUserControl
        {
            get;
            set;
        }

        internal static bool IsSwapOutMode
        {
            get;
            set;
        }

        /// <summary>
        /// True when the magnitude is at most 1e-9. For example, 5e-10 counts as zero and 2e-9 does
        /// not.
        /// </summary>
        public static bool AlmostZero(double number)
        {
            return Math.Abs(number) <= m_eps;
        }

        public static bool AlmostEqual(double number1, double number2)
        {
            // The allowed difference scales with the magnitudes. For example, 1000 and
            // 1000.0000005 differ by 5e-7, which is within about 2e-6 (their sum times 1e-9).
            double sum = Math.Abs(number1) + Math.Abs(number2);
            // Near zero the relative test would reject almost everything, so two values whose
            // magnitudes sum below 1e-9 count as equal.
            if (sum < m_eps)
            {
                return true;
            }

            return Math.Abs(number1 - number2) <= (sum * m_eps);
        }

        public static ImageSource ChangeBitmapToImageSource(System.Drawing.Bitmap bmp)
        {
            // GetHbitmap allocates a GDI handle that the managed bitmap does not own. It is
            // released with DeleteObject once the BitmapSource has been created.
            IntPtr hBitmap = bmp.GetHbitmap();

            ImageSource WpfBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());

            if (!DeleteObject(hBitmap))
            {
                System.Exception ex = new System.ComponentModel.Win32Exception();
            }

            return WpfBitmap;
        }

        /// <summary>
        /// Only looks the part type up and never creates one. A null document or button gives
        /// false.
        /// </summary>
        public static bool IsFabricationPartTypeExist(Document document,
                             Autodesk.Revit.DB.FabricationServiceButton serviceButton, int buttonCondition)
        {
            if (document != null && serviceButton != null)
            {
                ElementId elementId = Autodesk.Revit.DB.FabricationPartType.Lookup(document,
                                             serviceButton, buttonCondition);
                return elementId != ElementId.InvalidElementId;
            }

            return false;
        }

        /// <summary>
        /// Unlike IsFabricationPartTypeExist, this creates a missing part type in its own
        /// transaction, so it needs a context where the document can start one. A null document or
        /// button gives null.
        /// </summary>
        public static ElementId GetFabricationPartTypeId(Document document, Autodesk.Revit.DB.FabricationServiceButton serviceButton, int buttonCondition)
        {
            if (document != null && serviceButton != null)
            {
                ElementId elementId = Autodesk.Revit.DB.FabricationPartType.Lookup(document,
                                             serviceButton, buttonCondition);
                if (elementId == ElementId.InvalidElementId)
                {
                    using (Transaction transaction = new Transaction(document, Properties.Resources.StringTransactionCreatePartType))
                    {
                        transaction.Start();
                        try
                        {
                            Autodesk.Revit.DB.FabricationPartType fabricationPartType = Autodesk.Revit.DB.FabricationPartType.Create(document,
                                                        serviceButton, buttonCondition);

                            transaction.Commit();
                            return fabricationPartType.Id;
                        }
                        catch(Autodesk.Revit.Exceptions.InvalidOperationException) 
                        {
                            // If creation fails, the transaction is rolled back and the
                            // InvalidElementId from the lookup is returned.
                            transaction.RollBack();
                        }
                    }
                }

                return elementId;
            }

            return null;
        }
           
        /// <summary>
        /// Retrieves the first matching element of type T that is found
        /// by scanning the specified visual tree recursively depth-first.
        /// Returns null if no such item has been found: a null value of
        /// type T then indicates that no match has been found, any non-null
        /// value represents the actual matching element found.
        /// </summary>
        /// <typeparam name="T">Type of the sought element</typeparam>
        /// <param name="parentElement">Root of visual tree to scan</param>
        /// <returns>Matching element (if any), null otherwise</returns>
        public static T FindFirstElementInVisualTree<T>(DependencyObject parentElement)
                       where T : DependencyObject
        {
            // Each child is tested and then searched before its next sibling, so a match deep
            // under an earlier child wins over a later sibling. The root itself is never tested.
            var count = VisualTreeHelper.GetChildrenCount(parentElement);
            if (count == 0)
                return null;

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parentElement, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    var result = FindFirstElementInVisualTree<T>(child);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Get Listview's working width, substract the possible vertical scroll bar width
        /// </summary>
        /// <param name="listView"></param>
        public static double GetListViewWorkingWidth(ListView listView)
        {
            if (listView == null)
            {
                return 0.0;
            }

            double scrollbarWidth = 0.0;

            // Check whether already has vertical ScrollBar or not
            ScrollViewer sv = GetChildOfType<ScrollViewer>(listView);
            // The width is reduced only while the vertical scrollbar is visible. For example, an
            // ActualWidth of 300 with a 17-pixel scrollbar gives 283.
            if (sv != null && sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                scrollbarWidth = SystemParameters.VerticalScrollBarWidth;
            }  

           double width = listView.ActualWidth - scrollbarWidth;

            return width;
        }

        /// <summary>
        /// Search child item with specified type in the visual tree root
        /// </summary>
        /// <param name="depObj">visual tree root</param>
        public static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            // A null root gives null. Only descendants are tested, never the root itself.
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
