/*
 * Passes analysis results from code that calls the Send methods to code that calls the Get
 * methods. Each Send method keeps the newest value in a public field or property, and most also
 * put it in a ConcurrentQueue that the matching Get method dequeues from, returning null when the
 * queue is empty. Processed data, breath indices, breath-by-breath records and chart raw data
 * build up in their queues. The chart and live-data variable lists and the raw data buffer are
 * cleared before each enqueue, so they normally hold only the newest item. Chart datasets, live
 * data, last breath and breath history are stored but never queued.
 */
using System.Collections.Concurrent;
using System.Reflection.Emit;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.PipeLines;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace AltaLor.SDK.Analysis;

public class Analysis
{
    /// <summary>
    /// Latest-value snapshots, replaced by each matching Send call and never queued, so a reader
    /// sees only the most recent value.
    /// </summary>
    public LiveDataSet LiveData;
    public BreathDataSet LastBreath;
    public List<LiveDataSet> LastLiveData;
    public List<FullBreathData> BreathHistory;
    public List<List<Tuple<double, double>>> DataSetsVolume { get; private set; }
    public List<List<Tuple<double, double>>> DataSetsPressureEffort { get; private set; }
    public List<List<Tuple<double, double>>> DataSetsFlow { get; private set; }
    public List<string> LabelsVolume { get; private set; }
    public List<string> LabelsPressureEffort { get; private set; }
    public List<string> LabelsFlow { get; private set; }
    public ASLProcessedData ProcessedData { get; set; }
    public ASLBreathIndices Indices { get; set; }
    public List<VarsForAnalysis> VarsForAnalysisChart { get; set; }
    public List<VarsForAnalysis> VarsForAnalysisLiveData { get; set; }
    public List<RawData> BufferData { get; set; }
    public List<RawData> BufferDataChart { get; set; }
    /// <summary>
    /// Per-instance queues; each Get call removes one item, so each enqueued item reaches only one
    /// consumer.
    /// </summary>
    public ConcurrentQueue<ASLProcessedData> ProcessedDataBuffer = new ConcurrentQueue<ASLProcessedData>();
    public ConcurrentQueue<ASLBreathIndices> BreathIndicesBuffer = new ConcurrentQueue<ASLBreathIndices>();
    public ConcurrentQueue<List<VarsForAnalysis>> VarsForAnalysisBufferChart = new ConcurrentQueue<List<VarsForAnalysis>>();
    /// <summary>
    /// Static, so this queue and RawDataBuffer are shared by every Analysis instance, and a Clear
    /// in one instance's Send method empties them for all instances.
    /// </summary>
    public static ConcurrentQueue<List<VarsForAnalysis>> VarsForAnalysisBufferLiveData = new ConcurrentQueue<List<VarsForAnalysis>>();
    public ConcurrentQueue<DTO.BreathByBreathDTO> BreathByBreathBuffer = new ConcurrentQueue<DTO.BreathByBreathDTO>();
    public static ConcurrentQueue<List<RawData>> RawDataBuffer = new ConcurrentQueue<List<RawData>>();
    public ConcurrentQueue<List<RawData>> RawDataBufferChart = new ConcurrentQueue<List<RawData>>();
    public DTO.BreathByBreathDTO LastBreathByBreathData;
    /// <summary>
    /// Only SyncGetProcessedData takes this semaphore; the enqueue in SendProcessedData and the
    /// dequeue in GetProcessedData do not.
    /// </summary>
    private SemaphoreSlim processedDataLock = new SemaphoreSlim(1, 1);


    public int GetQueueCount()
    {
        return ProcessedDataBuffer.Count;
    }

    public bool HasData()
    {
        return !ProcessedDataBuffer.IsEmpty;
    }

    /// <summary>
    /// Contains no await, like the other async Get and Send methods, so it runs synchronously and
    /// returns a completed task. If the queue empties between the IsEmpty check and TryDequeue,
    /// data stays null, so the caller gets null in both cases.
    /// </summary>
    public async Task<ASLProcessedData> GetProcessedData()
    {
        if (ProcessedDataBuffer.IsEmpty) return null;

        ASLProcessedData data = null;
        ProcessedDataBuffer.TryDequeue(out data);

        return data;
    }

    public async Task<DTO.BreathByBreathDTO> GetBreathByBreath()
    {
        if (BreathByBreathBuffer.IsEmpty) return null;

        DTO.BreathByBreathDTO data = null;
        BreathByBreathBuffer.TryDequeue(out data);

        return data;
    }

    public async Task<ASLBreathIndices> GetBreathIndices()
    {
        if (BreathIndicesBuffer.IsEmpty) return null;

        ASLBreathIndices retIndices = null;

        BreathIndicesBuffer.TryDequeue(out retIndices);

        return retIndices;
    }

    public async Task<List<VarsForAnalysis>> GetVarsForAnalysisChart()
    {
        if (VarsForAnalysisBufferChart.IsEmpty) return null;
        List<VarsForAnalysis> vars = null;
        VarsForAnalysisBufferChart.TryDequeue(out vars);

        return vars;
    }

    public async Task<List<VarsForAnalysis>> GetVarsForAnalysisLiveData()
    {
        if (VarsForAnalysisBufferLiveData.IsEmpty) return null;
        List<VarsForAnalysis> vars = null;
        VarsForAnalysisBufferLiveData.TryDequeue(out vars);

        return vars;
    }

    public async Task<List<RawData>> GetRawData()
    {
        
        if (RawDataBuffer.IsEmpty) return null;
        List<RawData> rawData = null;
        RawDataBuffer.TryDequeue(out rawData);
        
        
        return rawData;
    }

    public async Task<List<RawData>> GetRawDataChart()
    {
        if (RawDataBufferChart.IsEmpty) return null;
        List<RawData> rawData = null;
        RawDataBufferChart.TryDequeue(out rawData);

        return rawData;
    }

    /// <summary>
    /// Checks IsEmpty before taking the semaphore and then dequeues under it; a null result means
    /// nothing was available.
    /// </summary>
    public ASLProcessedData SyncGetProcessedData()
    {
        if (ProcessedDataBuffer.IsEmpty) return null;

        processedDataLock.Wait();
        ASLProcessedData c = null;
        ProcessedDataBuffer.TryDequeue(out c);
        processedDataLock.Release();
        return c;
    }

    public ASLBreathIndices SyncGetBreathIndices()
    {
        if (BreathIndicesBuffer.IsEmpty) return null;
        ASLBreathIndices c = null;
        BreathIndicesBuffer.TryDequeue(out c);
        return c;
    }

    public List<VarsForAnalysis> SyncGetVarsForAnalysis()
    {
        if (VarsForAnalysisBufferChart.IsEmpty) return null;
        List<VarsForAnalysis> c = null;
        VarsForAnalysisBufferChart.TryDequeue(out c);
        return c;
    }

    /// <summary>
    /// Stores the six references as given, so later changes the caller makes to these lists show
    /// through the properties.
    /// </summary>
    public void SendChartData(
        List<List<Tuple<double, double>>> dataSetsVolume,
        List<List<Tuple<double, double>>> dataSetsPressureEffort,
        List<List<Tuple<double, double>>> dataSetsFlow,
        List<string> labelsVolume,
        List<string> labelsPressureEffort,
        List<string> labelsFlow
    )
    {
        DataSetsVolume = dataSetsVolume;
        DataSetsPressureEffort = dataSetsPressureEffort;
        DataSetsFlow = dataSetsFlow;
        LabelsVolume = labelsVolume;
        LabelsPressureEffort = labelsPressureEffort;
        LabelsFlow = labelsFlow;
    }
    
    /// <summary>
    /// Keeps the record as the latest value and also queues it, so GetBreathByBreath returns every
    /// record in arrival order, not just the last one.
    /// </summary>
    public void SendBreathByBreathData(DTO.BreathByBreathDTO lastBreathByBreathDTO)
    {
        
        LastBreathByBreathData = lastBreathByBreathDTO;
        BreathByBreathBuffer.Enqueue(lastBreathByBreathDTO);
    }


    public void SendLiveDataSet(LiveDataSet liveDataSet)
    {
        LiveData = liveDataSet;
    }

    public void SendLastLiveData(List<LiveDataSet> liveDataSets)
    {
        LastLiveData = liveDataSets;
    }

    public void SendLastBreath(BreathDataSet breathDataSet)
    {
        LastBreath = breathDataSet;
    }

    public void SendFullBreathData(List<FullBreathData> breathHistory)
    {
        BreathHistory = breathHistory;
    }

    public void SendProcessedData(ASLProcessedData processedData)
    {
        ProcessedData = processedData;
        
        ProcessedDataBuffer.Enqueue(processedData);
    }

    public void SendIndices(ASLBreathIndices indices)
    {
        Indices = indices;
        BreathIndicesBuffer.Enqueue(indices);
    }

    /// <summary>
    /// Clearing first drops any list that no consumer has taken yet. For example, two sends
    /// followed by one GetVarsForAnalysisChart return only the second list.
    /// </summary>
    public async Task SendVarForAnalysisChart(List<VarsForAnalysis> varsForAnalysisChart)
    {
        VarsForAnalysisChart = varsForAnalysisChart;
        VarsForAnalysisBufferChart.Clear();
        VarsForAnalysisBufferChart.Enqueue(varsForAnalysisChart);
    }

    public async Task SendVarForAnalysisLiveData(List<VarsForAnalysis> varsForAnalysisLiveData)
    {
        VarsForAnalysisLiveData = varsForAnalysisLiveData;
        VarsForAnalysisBufferLiveData.Clear();
        VarsForAnalysisBufferLiveData.Enqueue(varsForAnalysisLiveData);
    }

    public async Task SendRawDataBuffer(List<RawData> rawDataBuffer)
    {
        BufferData = rawDataBuffer;
        RawDataBuffer.Clear();
        RawDataBuffer.Enqueue(rawDataBuffer);
    }

    /// <summary>
    /// Unlike SendRawDataBuffer, this does not clear the queue, so every chart buffer sent waits in
    /// order for GetRawDataChart.
    /// </summary>
    public async Task SendRawDataBufferChart(List<RawData> rawDataBufferChart)
    {
        BufferDataChart = rawDataBufferChart;
        RawDataBufferChart.Enqueue(rawDataBufferChart);
    }
}
