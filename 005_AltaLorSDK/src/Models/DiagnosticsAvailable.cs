/*
 * A diagnostic name with a note, keyed by an integer id.
 */
namespace AltaLor.SDK.Models
{
    public class DiagnosticsAvailable
    {
        public int DiagnosticId { get; set; }
        public string Diagnostic { get; set; }
        public string Note { get; set; }
    }
}
