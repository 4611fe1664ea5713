
/*
 * Summary values for one breath, from pressures and volumes to timing and work of breathing; every
 * value is a double except the ProperIERation text.
 */
namespace AltaLor.SDK.Analysis;
public class BreathDataSet
{
    public double Ppeak { get; set; }
    public double BreathRate { get; set; }
    public double InspVt { get; set; }
    public double ExpVt { get; set; }

    public double PEEP { get; set; }
    public double ITime { get; set; }
    public double ETime { get; set; }
    public double IERatio { get; set; }
    public double PeakFlow { get; set; }
    public double Pplat { get; set; }
    public double Pmean { get; set; }
    public double AutoPEEP { get; set; }

    public double TimeToTrigger { get; set; }
    public double P_01 { get; set; }
    public double PatientWOB { get; set; }
    public double TotalSysWOB { get; set; }
    public string ProperIERation { get; set; }

    public double MV { get; set; }
    public double StartTime { get; set; }
    

    /// <summary>
    /// Double properties already default to 0, so the only effective change here is that
    /// ProperIERation starts as an empty string instead of null.
    /// </summary>
    public BreathDataSet()
    {
        AutoPEEP = 0;
        BreathRate = 0;
        ETime = 0;
        ExpVt = 0;
        InspVt = 0;
        ITime = 0;
        PatientWOB = 0;
        TotalSysWOB = 0;
        IERatio = 0;
        ProperIERation = "";
        P_01 = 0;
        PeakFlow = 0;
        PEEP = 0;
        Pmean = 0;
        Ppeak = 0;
        TimeToTrigger = 0;
        Pplat = 0;
        MV = 0;
        StartTime = 0;
    }
}
