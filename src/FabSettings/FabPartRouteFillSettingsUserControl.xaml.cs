/*
 * Lets the user edit the three open-connector indicator colors (plan, towards and away) that
 * UIFabricationUtils stores. The constructor loads the current values and paints each one into a
 * button label and a preview rectangle. Each button opens Revit's ColorSelectionDialog seeded with
 * the present color, and only on confirmation updates the property and both visuals. The edits
 * stay in this control until OK_Click writes all three back through UIFabricationUtils.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace FabSettings
{
    public partial class FabPartRouteFillSettingsUserControl : System.Windows.Controls.UserControl
    {
        public Autodesk.Revit.DB.Color PlanColor
        {
            get { return m_planColor; }
            set { m_planColor = value; }
        }
        public Autodesk.Revit.DB.Color TowardsColor
        {
            get { return m_towardsColor; }
            set { m_towardsColor = value; }
        }
        public Autodesk.Revit.DB.Color AwayColor
        {
            get { return m_awayColor; }
            set { m_awayColor = value; }
        }
        /// <summary>
        /// These red, green and blue defaults are replaced in the constructor by the values read
        /// from UIFabricationUtils.
        /// </summary>
        private Autodesk.Revit.DB.Color m_planColor = new Autodesk.Revit.DB.Color(255, 0, 0);
        private Autodesk.Revit.DB.Color m_towardsColor = new Autodesk.Revit.DB.Color(0, 255, 0);
        private Autodesk.Revit.DB.Color m_awayColor = new Autodesk.Revit.DB.Color(0, 0, 255);

        /// <summary>
        /// Initializes a new instance of the FabPartRouteFillSettingsUserControl class.
        /// </summary>
        public FabPartRouteFillSettingsUserControl()
        {
            // Must run first: it creates the named buttons and rectangles, and the Set helpers
            // would silently skip them while they are still null.
            InitializeComponent();
            PlanColor = Autodesk.Revit.UI.UIFabricationUtils.GetOpenConnectorIndicatorPlanColor();
            TowardsColor = Autodesk.Revit.UI.UIFabricationUtils.GetOpenConnectorIndicatorTowardsColor();
            AwayColor = Autodesk.Revit.UI.UIFabricationUtils.GetOpenConnectorIndicatorAwayColor();
            SetButtonColor(ColorButtonPlan, m_planColor);
            SetPreviewColor(ColorRectPlan, m_planColor);
            SetButtonColor(ColorButtonTowards, m_towardsColor);
            SetPreviewColor(ColorRectTowards, m_towardsColor);
            SetButtonColor(ColorButtonAway, m_awayColor);
            SetPreviewColor(ColorRectAway, m_awayColor);
        }
        /// <summary>
        /// The towards and away handlers follow the same flow; only the property and the controls
        /// they touch differ.
        /// </summary>
        private void Plan_btnColorClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Autodesk.Revit.UI.ColorSelectionDialog colorDialog = new Autodesk.Revit.UI.ColorSelectionDialog();
            if (colorDialog != null)
            {
                colorDialog.OriginalColor = PlanColor;
                // Show returns once the dialog closes. Any result other than Confirmed leaves the
                // stored color and its visuals as they were.
                ItemSelectionDialogResult result = colorDialog.Show();
                if (result == ItemSelectionDialogResult.Confirmed)
                {
                    // The property, the button text and the preview are updated together so they
                    // stay in step.
                    PlanColor = colorDialog.SelectedColor;
                    SetButtonColor(ColorButtonPlan, PlanColor);
                    SetPreviewColor(ColorRectPlan, PlanColor);
                }
            }           
        }
        private void Towards_btnColorClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Autodesk.Revit.UI.ColorSelectionDialog colorDialog = new Autodesk.Revit.UI.ColorSelectionDialog();
            if (colorDialog != null)
            {
                colorDialog.OriginalColor = TowardsColor;
                ItemSelectionDialogResult result = colorDialog.Show();
                if (result == ItemSelectionDialogResult.Confirmed)
                {
                    TowardsColor = colorDialog.SelectedColor;
                    SetButtonColor(ColorButtonTowards, TowardsColor);
                    SetPreviewColor(ColorRectTowards, TowardsColor);
                }
            }            
        }
        private void Away_btnColorClick(object sender, RoutedEventArgs e)
        {
            Autodesk.Revit.UI.ColorSelectionDialog colorDialog = new Autodesk.Revit.UI.ColorSelectionDialog();
            if (colorDialog != null)
            {
                colorDialog.OriginalColor = AwayColor;
                ItemSelectionDialogResult result = colorDialog.Show();
                if (result == ItemSelectionDialogResult.Confirmed)
                {
                    AwayColor = colorDialog.SelectedColor;
                    SetButtonColor(ColorButtonAway, AwayColor);
                    SetPreviewColor(ColorRectAway, AwayColor);
                }
            }
        }
        /// <summary>
        /// Formats the label as "RGB" followed by each channel zero-padded to three digits; for
        /// example, Color(5, 40, 200) becomes "RGB 005-040-200". A null button is skipped.
        /// </summary>
        private void SetButtonColor(System.Windows.Controls.Button button, Autodesk.Revit.DB.Color color)
        {
            if (button != null)
            {
                String redString;
                // Zero takes its own branch but gives the same "000" the under-10 branch would,
                // since "00" + 0 is "000".
                if (color.Red == 0)
                {
                    redString = "000";
                }

                else if (color.Red < 10)
                {
                    redString = "00" + color.Red;
                }
                else if (color.Red < 100)
                {
                    // Values from 10 to 99 get one leading zero and 100 to 255 get none, so every
                    // channel is three characters wide.
                    redString = "0" + color.Red;
                }
                else
                {
                    redString = color.Red.ToString();
                }
                String greenString;
                if (color.Green == 0)
                {
                    greenString = "000";
                }

                else if (color.Green < 10)
                {
                    greenString = "00" + color.Green;
                }
                else if (color.Green < 100)
                {
                    greenString = "0" + color.Green;
                }
                else
                {
                    greenString = color.Green.ToString();
                }
                String blueString;
                if (color.Blue == 0)
                {
                    blueString = "000";
                }

                else if (color.Blue < 10)
                {
                    blueString = "00" + color.Blue;
                }
                else if (color.Blue < 100)
                {
                    blueString = "0" + color.Blue;
                }
                else
                {
                    blueString = color.Blue.ToString();
                }
                button.Content = "RGB " + redString + "-" + greenString + "-" + blueString;
            }
        }
        private void SetPreviewColor(System.Windows.Shapes.Rectangle rect, Autodesk.Revit.DB.Color color)
        {
            if (rect != null)
            {
                // A new brush is created on each call, using the color converted by
                // AssignColorFrom.
                rect.Fill = new SolidColorBrush(AssignColorFrom(color));
            }
        }
        private System.Windows.Media.Color AssignColorFrom(Autodesk.Revit.DB.Color fromColor)
        {
            // FromRgb sets alpha to 255, so the preview is opaque whatever the source color.
            return System.Windows.Media.Color.FromRgb(fromColor.Red, fromColor.Green, fromColor.Blue);
        }
        /// <summary>
        /// Writes all three colors back whether or not they changed. This handler itself closes no
        /// window.
        /// </summary>
        public void OK_Click(object sender, RoutedEventArgs e)
        {
            Autodesk.Revit.UI.UIFabricationUtils.SetOpenConnectorIndicatorPlanColor(PlanColor);
            Autodesk.Revit.UI.UIFabricationUtils.SetOpenConnectorIndicatorTowardsColor(TowardsColor);
            Autodesk.Revit.UI.UIFabricationUtils.SetOpenConnectorIndicatorAwayColor(AwayColor);
        }
    }
}
