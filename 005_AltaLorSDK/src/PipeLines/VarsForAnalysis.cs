/*
 * Flat record of per-sample model values for analysis: R and C entries for trachea and each side,
 * temperatures, Pbaro, URC, sample period, breath number and flags. PipeLine fills it from live
 * lung-model data or parses it from comma-separated lines, setting Pbaro to a fixed value either
 * way.
 */
namespace AltaLor.SDK.PipeLines;

public class VarsForAnalysis
{
    public double Frequency { get; set; }
    public double RTracheaIn { get; set; }
    public double RTracheaOut { get; set; }
    public double RLeftIn { get; set; }
    public double RLeftOut { get; set; }
    public double RRightIn { get; set; }
    public double RRightOut { get; set; }
    public double CLeft { get; set; }
    public double CRight { get; set; }
    public double CLeftCompensated { get; set; }
    public double CRightCompensated { get; set; }
    public double GasTemp { get; set; }
    public double CylinderTemp { get; set; }
    public double Pbaro { get; set; }
    public double URC { get; set; }
    public double SamplePeriod { get; set; }
    public bool SpontaneousBreath { get; set; }
    public int BreathFileNum { get; set; }
    public int LungModel { get; set; }
    public double CylinderDeadspace { get; set; }
    public double Rconnector { get; set; }
    public double Rtubing { get; set; }
}
