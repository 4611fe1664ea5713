// Stand-in for the Pulse physiology engine's patient configuration and data requests (Pulse.CDM).
namespace Pulse.CDM
{
    public class SEPatient
    {
        internal ePatient_Sex Sex { get; private set; }

        public void SetSex(ePatient_Sex sex)
        {
            Sex = sex;
        }
    }

    public class SEPatientConfiguration
    {
        private readonly SEPatient _patient = new();

        public SEPatient GetPatient() => _patient;
    }

    /// <summary>
    /// One value the engine reports on each PullData, by property name; the unit is kept as given.
    /// </summary>
    public class SEDataRequest
    {
        private readonly string _propertyName;
        private readonly Unit? _unit;

        private SEDataRequest(string propertyName, Unit? unit)
        {
            _propertyName = propertyName;
            _unit = unit;
        }

        public string GetPropertyName() => _propertyName;

        public static SEDataRequest CreateMechanicalVentilatorDataRequest(string propertyName, Unit? unit)
        {
            return new SEDataRequest(propertyName, unit);
        }

        public override string ToString() => _unit == null ? _propertyName : _propertyName + "(" + _unit + ")";
    }

    public class SEDataRequestManager
    {
        private readonly List<SEDataRequest> _requests;

        public SEDataRequestManager(List<SEDataRequest> requests)
        {
            _requests = requests;
        }

        public List<SEDataRequest> GetDataRequests() => _requests;
    }
}
