using System.Windows.Controls;
using System.Windows.Input;

namespace HelperLibrary
{
    /// <summary>
    /// Key filters for text boxes that take numbers. Called from KeyDown / PreviewKeyDown handlers:
    /// a key that cannot be part of the number is marked handled, so the text box never sees it.
    /// Keys that edit, move the caret, commit or leave the box (Back, Delete, arrows, Home, End,
    /// Return, Tab, Escape) and Ctrl / Alt shortcuts pass through.
    /// </summary>
    public static class InputRestriction
    {
        /// <summary>Lets through digits only (no sign, no decimal separator).</summary>
        public static void AllowNumericInputOnly(object sender, KeyEventArgs e)
        {
            if (!IsDigitKey(e.Key) && !IsControlKey(e.Key))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets through digits and one decimal point: a second point is refused when the sender is a
        /// text box whose text outside the selection already holds one.
        /// </summary>
        public static void AllowDecimalInputOnly(object sender, KeyEventArgs e)
        {
            if (IsDigitKey(e.Key) || IsControlKey(e.Key))
            {
                return;
            }
            if ((e.Key == Key.OemPeriod || e.Key == Key.Decimal) && Keyboard.Modifiers == ModifierKeys.None)
            {
                var textBox = sender as TextBox;
                if (textBox == null)
                {
                    return;
                }
                string kept = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
                if (!kept.Contains("."))
                {
                    return;
                }
            }
            e.Handled = true;
        }

        // Shift turns the top-row digits into symbols; the keypad digits are digits either way.
        private static bool IsDigitKey(Key key)
        {
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                return true;
            }
            return key >= Key.D0 && key <= Key.D9 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0;
        }

        private static bool IsControlKey(Key key)
        {
            switch (key)
            {
                case Key.Back:
                case Key.Delete:
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                case Key.Home:
                case Key.End:
                case Key.Return:
                case Key.Tab:
                case Key.Escape:
                case Key.System:
                    return true;
            }
            return (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) != 0;
        }
    }
}
