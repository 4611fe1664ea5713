namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Contract for showing a text message. Each implementation decides how it is displayed.
    /// </summary>
    public interface IMessages
    {
        void ShowMessage(string message);
    }
}
