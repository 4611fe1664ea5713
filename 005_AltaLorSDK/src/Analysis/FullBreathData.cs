/*
 * Pairs one BreathDataSet with a list of LiveDataSet samples; both fields start null.
 */
namespace AltaLor.SDK.Analysis;

public class FullBreathData
{
    public List<LiveDataSet> LastLiveData;
    public BreathDataSet LastBreath;
    
}
