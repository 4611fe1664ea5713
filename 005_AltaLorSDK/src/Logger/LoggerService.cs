/*
 * Sends information, warning and error messages to one logger that the injected factory creates
 * under the fixed category "TextLogger".
 */
using Microsoft.Extensions.Logging;

namespace AltaLor.SDK.Logger
{
    public class LoggerService : ILoggerService
    {
        private readonly ILogger _logger;

        public LoggerService(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("TextLogger");
        }

        public void LogInformation(string message)
        {
            // The message is passed as a message template, so text in braces is read as a
            // placeholder.
            _logger.LogInformation(message);
        }

        public void LogWarning(string message)
        {
            _logger.LogWarning(message);
        }

        public void LogError(string message)
        {
            _logger.LogError(message);
        }
    }
}
