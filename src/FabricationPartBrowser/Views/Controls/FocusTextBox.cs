using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FabricationPartBrowser.Views.Controls
{
    /// <summary>
    /// TextBox that allows selecting words in their entirety when double clicked instead of
    /// just selecting a given character.
    /// 
    /// On mouse activation focus, the text is placed in the text box, but no text will be
    /// selected and the cursor will appear at the location where the user clicked.
    ///
    /// On keyboard activation focus, the entire text string will be selected.
    /// 
    /// On double click, the entire text string will be selected.
    /// </summary>
    public class FocusTextBox : TextBox
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FocusTextBox()
        {
            // The preview event runs before the base TextBox places the caret, so focus and
            // selection can be set first.
            this.AddHandler(TextBox.PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown));
            this.AddHandler(TextBox.GotFocusEvent,
                new RoutedEventHandler(OnGotFocus));
        }

        /// <summary>
        /// Handle the event that indicates that a mouse button was pressed.  In this
        /// case, it's the left mouse button.  We are using the preview event because we
        /// need to set the focus before the cursor is positioned correctly.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event's arguments.</param>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            if (e.ClickCount == 1)
            {
                // Set before Focus so that OnGotFocus, raised synchronously by Focus, knows the
                // focus came from the mouse and skips selecting all text; it is cleared again
                // before returning.
                m_wasMouseFocus = true;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If mouse activation focus, just focus the control.  The cursor will get
                    // placed at the desired location.
                    textBox.Focus();

                    // If there is a hit on a character, set the selection length to zero so
                    // that the cursor doesn't get shoved over the first character in the
                    // string when the user clicks on the left half of the first character.
                    Point pt = e.GetPosition(textBox);
                    bool setCursorPos = false;
                    // With snapping on, a click past the end of the text still maps to the last
                    // character, so a second unsnapped lookup below tells a real hit from empty
                    // space.
                    int pos1 = textBox.GetCharacterIndexFromPoint(pt, true);
                    if (pos1 == textBox.Text.Length - 1)
                    {
                        // If the click position is in the last character, set the cursor
                        // position only if there is a character hit.
                        int pos2 = textBox.GetCharacterIndexFromPoint(pt, false);
                        // A click in the empty area after the text selects everything, as keyboard
                        // focus would.
                        if (pos2 == -1)
                        {
                            // No character hit - select all text.
                            textBox.SelectAll();
                            e.Handled = true;
                        }
                        else
                        {
                            setCursorPos = true;
                        }
                    }
                    else
                    {
                        setCursorPos = true;
                    }

                    if (setCursorPos)
                    {
                        // A zero-length selection at the hit index puts the caret where the user
                        // clicked; handling the event stops the base class from moving it again.
                        textBox.Select(pos1, 0);
                        e.Handled = true;
                    }
                }
                m_wasMouseFocus = false;
            }
            else if (e.ClickCount == 2)
            {
                // Keyboard focus and double click - select all text. Handling the event stops the
                // base class from selecting only the word under the mouse.
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handle the event indicating that the text box gained keyboard focus.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event's arguments.</param>
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Mouse focus leaves the caret where it was placed instead of selecting all text.
            if (m_wasMouseFocus)
            {
                // Doing a mouse focus
                e.Handled = true;
                return;
            }

            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Text box obtained keyboard focus - select all text.
            textBox.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Flag to indicate the last focus was by mouse.
        /// </summary>
        private bool m_wasMouseFocus = false;
    }
}
