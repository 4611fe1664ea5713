namespace DiseaseStateDB
{
    public partial class AffectedParameters
    {
        public long AffectedParameterID { get; set; }
        /// <summary>
        /// Mild and moderate may be empty; the severe value is always set.
        /// </summary>
        public double? MildValue { get; set; }
        public double? ModerateValue { get; set; }
        public double SevereValue { get; set; }
        public long VariableID { get; set; }
        public long StateID { get; set; }

        public virtual Variables Variables { get; set; }
    }
}
