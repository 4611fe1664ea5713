namespace DiseaseStateDB
{
    public partial class Modules
    {
        public long ModuleID { get; set; }
        /// <summary>
        /// The config module the variables belong to, e.g. "(lung_model)".
        /// </summary>
        public string Name { get; set; }
    }
}
