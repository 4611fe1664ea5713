/*
 * One variable's row: its name and, by ModuleID, its owning module.
 */
namespace DiseaseStateDB
{
    public partial class Variables
    {
        public long VariableID { get; set; }
        public string Name { get; set; }
        public long ModuleID { get; set; }

        public virtual Modules Modules { get; set; }
    }
}
