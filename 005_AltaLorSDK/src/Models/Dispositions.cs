/*
 * A disposition text keyed by an integer id.
 */
namespace AltaLor.SDK.Models
{
    public class Dispositions
    {
        public int DispositionId { get; set; }
        public string Disposition { get; set; }
    }
}
