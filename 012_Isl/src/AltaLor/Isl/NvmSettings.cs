namespace AltaLor.Isl
{
    /// <summary>
    /// The device's stored settings as read from a LungNvm frame; ToMessage gives them back for
    /// saving unchanged.
    /// </summary>
    public class NvmSettings
    {
        readonly LungNvmSettingsMessage _msg;

        public NvmSettings(LungNvmSettingsMessage msg)
        {
            _msg = msg.Clone();
        }

        public LungNvmSettingsMessage ToMessage()
        {
            return _msg.Clone();
        }
    }
}
