/*
 * Abstracts showing a text message, either on the console or in a message box.
 */
namespace Plugin_ASLSessionControl
{
    public interface IMessages
    {
        void ShowMessage(string message);
    }
}
