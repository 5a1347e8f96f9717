/*
 * Edits a color through a Color dependency property that is mirrored by Red, Green and Blue byte
 * properties, and reports each change of Color with a bubbling routed ColorChanged event. Setting
 * Color copies its channels into the three bytes, and setting a byte rebuilds Color from the
 * current value with that channel replaced. The two callbacks feed each other but stop after one
 * round, because WPF only invokes a property-changed callback when the new value differs from the
 * old one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FabSettings
{
    public partial class ColorPickerUserControl : UserControl
    {
        public ColorPickerUserControl()
        {
            InitializeComponent();
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorPickerUserControl), new FrameworkPropertyMetadata(OnColorChanged));

        public byte Red
        {
            get { return (byte)GetValue(RedProperty); }
            set { SetValue(RedProperty, value); }
        }

        /// <summary>
        /// All three channel properties share OnColorRGBChanged as their change callback, which
        /// tells them apart by e.Property.
        /// </summary>
        public static DependencyProperty RedProperty =
            DependencyProperty.Register("Red", typeof(byte), typeof(ColorPickerUserControl), new FrameworkPropertyMetadata(OnColorRGBChanged));

        public byte Green
        {
            get { return (byte)GetValue(GreenProperty); }
            set { SetValue(GreenProperty, value); }
        }

        public static DependencyProperty GreenProperty =
            DependencyProperty.Register("Green", typeof(byte), typeof(ColorPickerUserControl), new FrameworkPropertyMetadata(OnColorRGBChanged));

        public byte Blue
        {
            get { return (byte)GetValue(BlueProperty); }
            set { SetValue(BlueProperty, value); }
        }

        public static DependencyProperty BlueProperty =
            DependencyProperty.Register("Blue", typeof(byte), typeof(ColorPickerUserControl), new FrameworkPropertyMetadata(OnColorRGBChanged));

        static ColorPickerUserControl()
        {
            // The routed event is registered once for the type here, so ColorChangedEvent is set
            // before any instance subscribes to ColorChanged or raises it.
            ColorChangedEvent = EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPickerUserControl));
        }

        private static void OnColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var dlg = (ColorPickerUserControl)sender;

            var oldColor = (Color)e.OldValue;
            var newColor = (Color)e.NewValue;

            // Example: when Color goes from (A255,10,20,30) to (A255,10,99,30), Red and Blue
            // receive unchanged values, so no callback fires for them. Green becomes 99, and its
            // callback rebuilds the same Color, which triggers nothing further.
            dlg.Red = newColor.R;
            dlg.Green = newColor.G;
            dlg.Blue = newColor.B;

            dlg.previousColor = oldColor;

            // This runs once per effective Color change, whether the change came from Color itself
            // or from a channel setter.
            dlg.OnColorChanged(oldColor, newColor);
        }

        private static void OnColorRGBChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var dlg = (ColorPickerUserControl)sender;
            // Starts from the current Color so that alpha and the other two channels are kept.
            // Color is a struct, so editing this local copy does not touch the property until it
            // is assigned back below.
            var color = dlg.Color;

            if (e.Property == RedProperty)
                color.R = (byte)e.NewValue;
            else if (e.Property == GreenProperty)
                color.G = (byte)e.NewValue;
            else if (e.Property == BlueProperty)
                color.B = (byte)e.NewValue;

            dlg.Color = color;
        }

        #region Color Changed event handling

        public static readonly RoutedEvent ColorChangedEvent;

        public event RoutedPropertyChangedEventHandler<Color> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        /// <summary>
        /// Builds the event args from the old and new values and tags them with ColorChangedEvent,
        /// so RaiseEvent routes them to ColorChanged handlers.
        /// </summary>
        private void OnColorChanged(Color oldValue, Color newValue)
        {
            RoutedPropertyChangedEventArgs<Color> e = new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue);
            e.RoutedEvent = ColorChangedEvent;
            RaiseEvent(e);
        }

        #endregion

        private Color? previousColor = null;
    }
}
