/*
 * Button-set choices for the custom message box.
 */
namespace CustomMessageBox
{
    public enum CustomMessageBoxButton
    {
        YesNo,
        YesNoCancel,
        OK,
        OkCancel,
        None
    }
}
