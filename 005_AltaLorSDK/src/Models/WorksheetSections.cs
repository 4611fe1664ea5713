/*
 * Holds one worksheet section as a number and a title.
 */
namespace AltaLor.SDK.Models
{
    public partial class WorksheetSections
    {
        public int SectionNumber { get; set; }
        public string SectionTitle { get; set; }
    }
}
