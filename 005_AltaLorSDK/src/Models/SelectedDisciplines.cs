/*
 * Holds a pair of integer discipline ids and an optional default flag that may be null.
 */
namespace AltaLor.SDK.Models
{
    public partial class SelectedDisciplines
    {
        public int DisciplineId { get; set; }
        public int SelectedDisciplineId { get; set; }
        public bool? DefaultDiscipline { get; set; }
    }
}
