using PipeConnector.ClientDataHandler;

namespace PipeConnector.ErrorDataHandler
{
    /// <summary>
    /// Every MainHandler holds one: it writes the errors the connector reports (a variable or
    /// file it does not know, a device it cannot open) to the trace output.
    /// </summary>
    public class ErrorHandler : SpecificHandler
    {
        internal override string Name => "error";

        internal override void Handle(Message Message)
        {
            System.Diagnostics.Trace.WriteLine("PipeConnector: " + string.Join(" ", Message.Args ?? Array.Empty<string>()));
        }
    }
}
