/*
 * Dialog kinds; the type-based Show maps each to buttons and an icon.
 */
namespace CustomMessageBox
{
    public enum MessageBoxType
    {
        YesNo,
        YesNoCancel,
        Information,
        Error,
        Warning,
        None,
    }
}
