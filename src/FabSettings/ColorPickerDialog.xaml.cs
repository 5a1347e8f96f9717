/*
 * Hosts a colorPicker control inside a window. The constructor seeds both m_color and the picker
 * with the caller's color, and each ColorChanged report from the picker overwrites m_color, which
 * the color property exposes. The OK and Cancel handlers set DialogResult to true or false and
 * close the window. m_color is not restored on cancel, so it holds the last picked color whichever
 * button closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FabSettings
{
    /// <summary>
    /// Interaction logic for ColorPickerDialog.xaml
    /// </summary>
    public partial class ColorPickerDialog : Window
    {
        private Color m_color;

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }
       

        public ColorPickerDialog(Color color)
        {
            InitializeComponent();
            m_color = color;
            colorPicker.Color = m_color;

        }


        private void OnButton_Ok(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnButton_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void colorPicker_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            m_color = e.NewValue;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
