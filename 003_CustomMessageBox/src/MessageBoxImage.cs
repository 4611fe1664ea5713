/*
 * Icon choices for the dialog, used by Show's image parameter.
 */
namespace CustomMessageBox
{
    public enum MessageBoxImage
    {
        Warning,
        Question,
        Information,
        Error,
        None,
    }
}
