// Stand-in for the patient-simulator host's API: the plug-in contract the host loads plug-ins through.
namespace LaerdalSimulatorAPI
{
    /// <summary>
    /// A plug-in the host shows. The host calls Create, then SetupParameters, shows Content under
    /// DisplayName and calls PrepareToClose before it closes.
    /// </summary>
    public interface IPlugin
    {
        void Create();
        void SetupParameters();
        object Content { get; }
        string DisplayName { get; }
        void PrepareToClose();
    }
}
