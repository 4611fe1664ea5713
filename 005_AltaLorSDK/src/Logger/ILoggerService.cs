    /*
     * Minimal logging contract with three levels, each taking only a message string.
     */
    using Microsoft.Extensions.Logging;
    using System.Runtime.CompilerServices;

    namespace AltaLor.SDK.Logger;
    public interface ILoggerService
    {
        void LogInformation(string message);
        void LogWarning(string message);
        void LogError(string message);
    }
