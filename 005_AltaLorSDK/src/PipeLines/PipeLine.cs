/*
 * Turns each lung-data packet and its lung model into a raw-data record with attached analysis
 * variables, buffers the records, and hands each batch of 40 to the analyser on a background task.
 * Process derives flow from the change in total piston volume since the previous packet, kept in
 * fields along with the last time and a first-packet time offset. Other members share state
 * through fields: they parse text lines, build chart series from a FIFO of samples, convert analog
 * channels, set tidal volume from breath minima, smooth and downsample with a carried-over window,
 * and map points onto a wrapping chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using AltaLor.SDK.Logger;
using AltaLor.Isl;
using AltaLor.SDK.FunctionClasses;
using ASLServer.FunctionClasses.Helpers_and_Utils.RespiPro;

using System.IO; // Used when pulling data from text files
using AltaLor.SDK.Analysis;
using System.Security.Cryptography;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing;
using AltaLor.SDK.Models;
using AltaLor.SDK.Devices;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.Scenario;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace AltaLor.SDK.PipeLines
{
    /// <summary>
    ///      Performs the analysis on the waveform data retrieved by each packet using the Isl library
    /// </summary>
    public class PipeLine
    {
        // Processed analog data of the current packet
        private AltaLor.SDK.DataModels.ASLData.ASLAnalogRawData _currentAnalogData;

        private List<AltaLor.SDK.DataModels.ASLData.RawData> _bufferChart;
        /// <summary>
        /// Raw records waiting to be sent; Process flushes it at 40 entries, while GetTidalVolume
        /// reads minima from it and ShiftBuffer replaces it with a trimmed copy.
        /// </summary>
        private List<AltaLor.SDK.DataModels.ASLData.RawData> _buffer;

        /// <summary>
        /// Number of X positions in the chart that GetChartData wraps around.
        /// </summary>
        private int _chartLength;

        /// <summary>
        /// May be null; WriteLastWindow only logs when one was given.
        /// </summary>
        private readonly ILoggerService? _logger;

        public double DataRate { get; set; } = 4;

        private bool _endOfSim;
        public LiveDataSet LiveData;            // Used for the real-time feedback readings
        /// <summary>
        /// Receives both the raw-data batches from Process and the chart series from
        /// ProcessChartData.
        /// </summary>
        public readonly Analysis.Analysis Analyser;

        private const short F = 21;
        /// <summary>
        /// Each smoothed point uses HalfWin samples either side plus the centre, 21 in all, one per
        /// row of g.
        /// </summary>
        private const int HalfWin = 10;
        /// <summary>
        /// Fixed value written as Pbaro into every live analysis record.
        /// </summary>
        private const double BAROMETRIC_BASE = 1033.3;
        
        /// <summary>
        /// Constructor for the PipeLine
        /// </summary>
        /// <param name="logger">Pass in the WPF logger</param>
        public PipeLine(ILoggerService? logger)
        {
            _currentAnalogData = new DataModels.ASLData.ASLAnalogRawData();
            _buffer = new List<AltaLor.SDK.DataModels.ASLData.RawData>();
            _bufferChart = new List<AltaLor.SDK.DataModels.ASLData.RawData>();

            _logger = logger;
            Analyser = new Analysis.Analysis();

            // Initialize processed data
            _lastModelVolume = 0;
            _lastSeconds = 0;
            _graphData.Clear();
            // Twenty empty samples seed the carried-over window, so the first SmoothAndDownsample
            // call has a left-hand context and WriteLastWindow can write positions 0 to 19 by
            // index.
            for (int i = 0; i < 20; i++)
                _lastWindow.Data.Add(new ProcessedData());

            // breathCount is static, so each new PipeLine resets it for every instance.
            breathCount = 0;
        }

        public delegate void StatusFeedbackEvent(string data);

        // Used for status feedbacks
        public static event StatusFeedbackEvent StatusEvent;

        public static async Task SendStatus(string data)
        {
        }

        /// <summary>
        ///  Entry point for every new data packet received. Converts the Isl lung data and model into a raw data sample
        ///  with its analysis variables and adds it to the buffer. Once the buffer holds 40 samples, it is sent to the
        ///  analyser and cleared.
        /// </summary>
        /// <param name="lungData">The lung data from the Isl</param>
        /// <param name="model">The computer model from the Isl</param>
        public async Task Process(AltaLor.Isl.LungData lungData, AltaLor.Isl.LungModel model)
        {
            // New In liveData model
            try
            {
                // New in LiveData Model
                var volDiff = lungData.PistonVolumePrimary + lungData.PistonVolumeSecondary - lastVolume;
                // Multiplying LoopTime by 0.0005 divides it by 2000, the same scale used for
                // LTTEMP; both differences are taken against values saved at the end of the
                // previous call.
                var timeDiff = lungData.LoopTime * 0.0005 - lastTime;

                // offsetTime starts at -1, so only the first packet sets it, clamped at 0; for
                // example a first LoopTime of 10000 makes a later LoopTime of 12000 give LTTEMP
                // 1.0.
                if (offsetTime < 0)
                {
                    offsetTime = Math.Max(lungData.LoopTime, 0);
                }
                LTTEMP = (lungData.LoopTime - offsetTime)/2000.0;
                
                // Batch size for the analyser; with the 0.002 sample period set below, 40 records
                // span 0.08 s.
                int maxBuff = 40;

                /****** Line graph Data Storage Arrangement of Data *********/
                _varsForAnalysisLiveData = new List<VarsForAnalysis>();
                // A new one-item list per record, so each record keeps its own snapshot of the
                // model values. CLeft and CRight are 1000 divided by the compliance coefficient
                // while the compensated fields keep the coefficient itself, so a coefficient of
                // 0.05 gives 20000 and 0.05. Temperatures come from the last ProcessAnalogData
                // result, or the defaults of a new ASLAnalogRawData if it has not run.
                _varsForAnalysisLiveData.Add(new VarsForAnalysis()
                {
                    BreathFileNum = lungData.BreathCount,
                    Frequency = 2000,
                    RTracheaIn = model.RTracheaIn,
                    RTracheaOut = model.RTracheaOut,
                    RLeftIn = model.RLeftIn,
                    RLeftOut = model.RLeftOut,
                    RRightIn = model.RRightIn,
                    RRightOut = model.RRightOut,
                    CLeft = 1000.0F / model.LeftCompliances.c_s0_a1,
                    CRight = 1000.0F / model.RightCompliances.c_s0_a1,
                    CLeftCompensated = model.LeftCompliances.c_s0_a1,
                    CRightCompensated = model.RightCompliances.c_s0_a1,
                    GasTemp = _currentAnalogData.AmbientTemperature, 
                    CylinderTemp = _currentAnalogData.PistonTemperatureSetting, 
                    Pbaro = BAROMETRIC_BASE, 
                    URC = model.Urc,
                    SamplePeriod = 0.002, 
                    SpontaneousBreath = true, 
                    LungModel = 1,
                    Rconnector = 0, 
                    Rtubing = 0 
                });

                // Volumes are scaled by 1000 for the chamber, tidal and total fields, and BaseLine
                // is piston volume minus model volume. Flow is volDiff / timeDiff * 60, so a rise
                // of 0.001 over 0.002 s gives 30; on the first packet the previous volume and time
                // are 0, and a repeated LoopTime makes timeDiff 0 and the flow Infinity or NaN.
                _buffer.Add(new DataModels.ASLData.RawData()
                {
                    Time = LTTEMP, 
                    AirwayPressure = lungData.AirwayPressure, 
                    BaseLine = lungData.PistonVolumePrimary + lungData.PistonVolumeSecondary - (lungData.ModelVolumeLeft + lungData.ModelVolumeRight), 
                    BreathFileNumber = lungData.BreathCount, 
                    Chamber1Pressure = lungData.ModelPressureLeft, 
                    Chamber2Pressure = lungData.ModelPressureRight, 
                    Chamber1Volume = lungData.ModelVolumeLeft * 1000.0F, 
                    Chamber2Volume = lungData.ModelVolumeRight*1000.0F, 
                    Flow = volDiff / timeDiff * 60.0F, 
                    MusclePressure =lungData.SpontBreathPressure, 
                    TidalVolume = (lungData.ModelVolumeLeft+lungData.ModelVolumeRight)*1000.0F, 
                    TotalVolume = (lungData.PistonVolumePrimary+lungData.PistonVolumeSecondary)*1000.0F, 
                    TrachealPressure = lungData.TrachealPressure, 
                    VarsForAnalysis=_varsForAnalysisLiveData
                });


                // The copy lets the background task keep its batch while _buffer is cleared
                // straight away. The task is not awaited, so Process returns before the analyser
                // finishes, and exceptions inside it do not reach the catch below.
                if (_buffer.Count >=  maxBuff)
                {
                    var bufferToSend = new List<AltaLor.SDK.DataModels.ASLData.RawData>(_buffer);
                    Task.Run(async () =>
                    {
                        await Analyser.SendRawDataBuffer(bufferToSend);
                    });
                    _buffer.Clear();
                }

                // Saved last so the next packet measures its differences from this one.
                lastVolume = lungData.PistonVolumePrimary + lungData.PistonVolumeSecondary;
                lastTime = (float)(lungData.LoopTime * 0.0005);
            }
            catch (Exception ex)
            {
                // An exception skips the saves above, so the next packet's flow spans back to the
                // last packet that completed; SendStatus is not awaited.
                SendStatus("ERROR " + ex.Message);
            }
        }


        /// <summary>
        /// Param FileContent is the loaded string from the LungData file
        /// </summary>
        /// <param name="fileContent"></param>
        /// <returns></returns>
        public List<VarsForAnalysis> ArrangeVarsForAnalysisData(string fileContent)
        {
            List<VarsForAnalysis> val = new List<VarsForAnalysis>();

            // Split by rows first
            var fileContents = fileContent.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            // Each non-empty line loses everything up to its first colon (or nothing when there is
            // none, since IndexOf returns -1), then its outer braces, and is split on commas. At
            // least 22 fields are needed or indexing throws; field 13 is not read and Pbaro is
            // fixed. Numbers use Double.Parse with the current culture and the flag is lowercased
            // for Boolean.Parse; any bad field throws out of the method, so no partial list is
            // returned.
            for (int i = 0; i < fileContents.Length; i++)
            {
                // Process once per line
                string line = fileContents[i].Trim();

                // Remove the start of the string
                line = line.Substring(line.IndexOf(':') + 1).Trim('{', '}');

                // Split the important data
                var arg = line.Split(',');

                // Create New Data
                var varsForAnalysis = new VarsForAnalysis()
                {
                    Frequency = Double.Parse(arg[0]),
                    RTracheaIn = Double.Parse(arg[1]),
                    RTracheaOut = Double.Parse(arg[2]),
                    RLeftIn = Double.Parse(arg[3]),
                    RLeftOut = Double.Parse(arg[4]),
                    RRightIn = Double.Parse(arg[5]),
                    RRightOut = Double.Parse(arg[6]),
                    CLeft = Double.Parse(arg[7]),
                    CRight = Double.Parse(arg[8]),
                    CLeftCompensated = Double.Parse(arg[9]),
                    CRightCompensated = Double.Parse(arg[10]),
                    GasTemp = Double.Parse(arg[11]),
                    CylinderTemp = Double.Parse(arg[12]),
                    Pbaro = 1.0333E+3,
                    URC = Double.Parse(arg[14]),
                    SamplePeriod = Double.Parse(arg[15]),
                    SpontaneousBreath = Boolean.Parse(arg[16].ToLower()),
                    BreathFileNum = Int32.Parse(arg[17]),
                    LungModel = Int32.Parse(arg[18]),
                    CylinderDeadspace = Double.Parse(arg[19]),
                    Rconnector = Double.Parse(arg[20]),
                    Rtubing = Double.Parse(arg[21]),
                };

                val.Add(varsForAnalysis);
            }

            return val;
        }

        private string ReadTestFileContents(string fileName)
        {
            // The path is fixed and relative, so it resolves against the process's working
            // directory; ReadAllText throws if the file is missing.
            var filePath = "FastParseBreath_buffer.txt";

            return File.ReadAllText(filePath);
        }

        private List<RawData> GenerateTestBuffer()
        {
            List<RawData> rawData = new List<RawData>();

            // All The Test data is stored in this file
            var fileContent = ReadTestFileContents("FastParseBreath_buffer.txt");

            var fileContents = fileContent.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            // Lines are cleaned as in ArrangeVarsForAnalysisData but split on single spaces, so a
            // double space makes an empty field that Double.Parse rejects; the 16 fields map in
            // order onto the RawData properties listed.
            for (int i = 0; i < fileContents.Length; i++)
            {
                // Process Once per line
                string line = fileContents[i].Trim();

                // Remove the start of the string
                line = line.Substring(line.IndexOf(':') + 1).Trim('{', '}');

                // Split the important data
                var arg = line.Split(' ');

                RawData rData = new RawData()
                {
                    AirwayPressure = Double.Parse(arg[0]),
                    Aux1 = Double.Parse(arg[1]),
                    Aux2 = Double.Parse(arg[2]),
                    BaseLine = Double.Parse(arg[3]),
                    BreathFileNumber = Double.Parse(arg[4]),
                    Chamber1Pressure = Double.Parse(arg[5]),
                    Chamber1Volume = Double.Parse(arg[6]),
                    Chamber2Pressure = Double.Parse(arg[7]),
                    Chamber2Volume = Double.Parse(arg[8]),
                    Flow = Double.Parse(arg[9]),
                    MusclePressure = Double.Parse(arg[10]),
                    OxygenSensor = Double.Parse(arg[11]),
                    TidalVolume = Double.Parse(arg[12]),
                    Time = Double.Parse(arg[13]),
                    TotalVolume = Double.Parse(arg[14]),
                    TrachealPressure = Double.Parse(arg[15]),
                };

                rawData.Add(rData);
            }

            return rawData;
        }

        /// <summary>
        ///  Adds the lung data to the graph data and plots the breath by calling the analyser SendChartData function
        /// </summary>
        /// <param name="lungData"></param>
        private void ProcessChartData(LungData lungData)
        {
            // Stores the ISL LungData
            _graphData.Add(lungData); 

            /**Plotting Section start**/
            List<Tuple<double, double>> modelVolume = new List<Tuple<double, double>>();
            // Six parallel (time, value) series rebuilt from the whole FIFO on every call.
            List<Tuple<double, double>> pistonVolume = new List<Tuple<double, double>>();
            List<Tuple<double, double>> modelPressure = new List<Tuple<double, double>>();
            List<Tuple<double, double>> musclePressure = new List<Tuple<double, double>>();
            List<Tuple<double, double>> modelFlow = new List<Tuple<double, double>>();
            List<Tuple<double, double>> pistonFlow = new List<Tuple<double, double>>();

            // Flow is the change in volume since the previous point, times 60. For example, 0.1
            // over 0.5 s gives 12. The first point has no previous point, so its flow is 0. Two
            // later points with the same time divide by zero and give Infinity or NaN.
            for (int i = 0; i < _graphData.Count; i++)
            {
                // Vars
                double time = _graphData[i].LoopTime / 2000.0;
                double mV = _graphData[i].ModelVolumeLeft + _graphData[i].ModelVolumeRight;
                double pV = _graphData[i].PistonVolumePrimary + _graphData[i].PistonVolumeSecondary;

                // The first point in the FIFO gets flow 0 on each call. The _last fields are
                // overwritten as the loop runs, so after it they hold the newest sample's values.
                double mFlow = i == 0 ? 0.0 : 60.0 * ((mV - _lastModelVolume) / (time - _lastSeconds));
                double pFlow = i == 0 ? 0.0 : 60.0 * ((pV - _lastPistonVolume) / (time - _lastSeconds));

                // Add to graphs
                modelVolume.Add(new Tuple<double, double>(time, mV));
                pistonVolume.Add(new Tuple<double, double>(time, pV));
                modelPressure.Add(new Tuple<double, double>(time, _graphData[i].AirwayPressure));
                musclePressure.Add(new Tuple<double, double>(time, _graphData[i].SpontBreathPressure));
                modelFlow.Add(new Tuple<double, double>(time, mFlow));
                pistonFlow.Add(new Tuple<double, double>(time, pFlow));

                // Save last known values
                _lastModelVolume = mV;
                _lastSeconds = time;
                _lastPistonVolume = pV;
            }

            // Labels
            var volumeUnits = new List<string>();
            var pressureUnits = new List<string>();
            var flowUnits = new List<string>();

            // Axis Lines
            var waveformsVolume = new List<List<Tuple<double, double>>>();
            var waveformsPressure = new List<List<Tuple<double, double>>>();
            var waveformsFlow = new List<List<Tuple<double, double>>>();

            // Series and labels are added in matching order, so position k in each waveform list
            // pairs with position k in its label list: model then piston for volume and flow,
            // airway pressure then effort for pressure.
            waveformsVolume.Add(modelVolume);
            volumeUnits.Add("Model Volume");

            waveformsVolume.Add(pistonVolume);
            volumeUnits.Add("Piston Volume");

            pressureUnits.Add("Airway Pressure");
            pressureUnits.Add("Effort");

            waveformsPressure.Add(modelPressure);
            waveformsPressure.Add(musclePressure);


            waveformsFlow.Add(modelFlow);
            flowUnits.Add("Model Flow");

            waveformsFlow.Add(pistonFlow);
            flowUnits.Add("Piston Flow");



            Analyser.SendChartData(waveformsVolume, waveformsPressure, waveformsFlow, volumeUnits, pressureUnits, flowUnits);
            /**Plotting Section end**/
        }

        /// <summary>
        /// Processes the analog data from the packet and converts it to useful data for further waveform analysis. This does not pass data 
        /// on to any other functions or to LiveData. 
        /// </summary>
        /// <param name="analogData">The data from the analog section of an ISL Packet</param>
        private void ProcessAnalogData(double[,] analogData)
        {
            // Only column 0 of rows 0 to 6 is read, so analogData needs at least 7 rows: 0 oxygen,
            // 1 barometric, 2 ambient temperature, 3 reference, 4 piston temperature, 5 and 6 the
            // aux values. Results go into _currentAnalogData, which Process reads for its
            // temperatures.
            double A = 5.515805824;
            double B = 82.73708736;
            double current_m = 101.33;
            double current_atmO = 5.6;
            double current_patmO = 0.0;

            _currentAnalogData.BarometricPressure = (analogData[1, 0] * A) + B;
            // Barometric pressure is set first because the O2 expression divides by it.
            _currentAnalogData.O2 = ((current_m - current_atmO) * analogData[0, 0]) / (current_atmO + (current_patmO / 10.133) + _currentAnalogData.BarometricPressure) * 100.0;

            _currentAnalogData.URef = analogData[3, 0];

            // Depends on URef set just above; a zero reference reading gives Infinity or NaN.
            _currentAnalogData.AmbientTemperature = (analogData[2, 0] / _currentAnalogData.URef + (-0.844368458)) / -0.005294717;

            _currentAnalogData.PistonTemperatureSetting = analogData[4, 0] * 10 + 0;
            _currentAnalogData.Aux1 = analogData[5, 0];
            _currentAnalogData.Aux2 = analogData[6, 0];
        }

        /// <summary>
        /// Reads and processes the minimum volume indices from a given data set to determine 
        /// tidal volume on a per-breath basis.
        /// </summary>
        /// <param name="NewValues"></param>
        /// <param name="dataIn"></param>
        private void GetTidalVolume(ushort NewValues, List<RawData> dataIn)
        {
            // With two or more minima, j walks forward through them: a sample uses minimum j while
            // its Time is before the Time of minimum j+1, and the last minimum once j reaches it.
            // i advances only after an assignment, so samples must be in time order. Example:
            // minima at times 1 and 3 and samples at 0.5, 2 and 4 use minima 0, 0 and 1. NewValues
            // must not exceed dataIn.Count, and the minimum indices point into _buffer, not
            // dataIn.
            if (BreathParsing.MinimumVolIndices.Count > 1)
            {
                int j = 0;
                double minVol = 0;
                for (int i = 0; i < NewValues;)
                {
                    if (j == BreathParsing.MinimumVolIndices.Count - 1 || dataIn[i].Time < _buffer[BreathParsing.MinimumVolIndices[j + 1]].Time)
                    {
                        // A negative minimum counts as 0, and a negative result is clamped too:
                        // total 450 against minimum 500 gives 0.
                        minVol = _buffer[BreathParsing.MinimumVolIndices[j]].TotalVolume;
                        if (minVol < 0)
                        {
                            minVol = 0;
                        }
                        dataIn[i].TidalVolume = dataIn[i].TotalVolume - minVol;
                        if (dataIn[i].TidalVolume < 0)
                        {
                            dataIn[i].TidalVolume = 0;
                        }
                        i++;
                    }
                    else
                    {
                        j++;
                    }
                }
            }
            else if (BreathParsing.MinimumVolIndices.Count > 0)
            {
                // With exactly one minimum every sample is measured against it; with none, tidal
                // volumes are left unchanged.
                double minVol = 0;
                minVol = _buffer[BreathParsing.MinimumVolIndices[0]].TotalVolume;
                if (minVol < 0)
                {
                    minVol = 0;
                }
                for (int i = 0; i < NewValues; i++)
                {
                    dataIn[i].TidalVolume = dataIn[i].TotalVolume - minVol;
                    if (dataIn[i].TidalVolume < 0)
                    {
                        dataIn[i].TidalVolume = 0;
                    }
                }
            }
        }

        // Sample offset is the last sample cut off item
        /// <summary>
        /// Smoothes the data presented by using a convolution operation and downsamples the result based on the data rate.
        /// </summary>
        /// <param name="dataIn"> The data container to be used for calculation.</param>
        /// <returns>A smoothed and downsampled ProcessedData set</returns>
        public ASLProcessedData SmoothAndDownsample(ASLProcessedData dataIn)
        {
            ASLProcessedData ret = new ASLProcessedData();

            try
            {
                // Prepending the previous call's last 20 samples gives the first points of this
                // packet a full window across the packet boundary; this modifies the caller's
                // list.
                dataIn.Data.InsertRange(0, _lastWindow.Data);

                //Saves last 20 samples to _lastWindow for use in next packet
                WriteLastWindow(dataIn);

                int index;
                // Starts HalfWin past the carried offset and stops HalfWin before the end so every
                // 21-sample window stays inside the list; the step is _downsampleFactor.
                for (index = HalfWin + _sampleOffset; index < (dataIn.Data.Count - HalfWin); index += _downsampleFactor)
                {
                    ProcessedData x = new ProcessedData();
                    // Each output is the weighted sum of 21 neighbours using column 0 of g;
                    // TotalVolume is rebuilt from the two chamber volumes instead of the input
                    // TotalVolume.
                    for (int gi = 0, j = index - HalfWin; j < (index + HalfWin + 1); j++, gi++)
                    {
                        x.AirwayPressure += (g[gi, 0] * dataIn.Data[j].AirwayPressure);
                        x.MusclePressure += (g[gi, 0] * dataIn.Data[j].MusclePressure);
                        x.Chamber1Pressure += (g[gi, 0] * dataIn.Data[j].Chamber1Pressure);
                        x.Chamber2Pressure += (g[gi, 0] * dataIn.Data[j].Chamber2Pressure);
                        x.TidalVolume += (g[gi, 0] * dataIn.Data[j].TidalVolume);
                        x.Chamber1Volume += (g[gi, 0] * dataIn.Data[j].Chamber1Volume);
                        x.Chamber2Volume += (g[gi, 0] * dataIn.Data[j].Chamber2Volume);
                        x.TotalVolume += (g[gi, 0] * (dataIn.Data[j].Chamber1Volume + dataIn.Data[j].Chamber2Volume));
                        x.TotalFlow += (g[gi, 0] * dataIn.Data[j].TotalFlow);
                        x.Chamber1Flow += (g[gi, 0] * dataIn.Data[j].Chamber1Flow);
                        x.Chamber2Flow += (g[gi, 0] * dataIn.Data[j].Chamber2Flow);
                        x.VentVolume += (g[gi, 0] * dataIn.Data[j].VentVolume);
                        x.VentFlow += (g[gi, 0] * dataIn.Data[j].VentFlow);
                        x.VentPressure += (g[gi, 0] * dataIn.Data[j].VentPressure);
                    }
                    // Time and breath number come from the centre sample and are not smoothed.
                    x.Time = dataIn.Data[index].Time;
                    x.BreathFileNumber = dataIn.Data[index].BreathFileNumber;
                    ret.Data.Add(x);
                }
                // Stores how far the last step overshot so spacing stays even across packets.
                // Example: 50 samples and step 4 visit 10, 14 up to 38, stop at 42, and store 2,
                // so the next call starts at index 12; with step 1 and a zero start offset it
                // stays 0. It is static, so all instances share it.
                _sampleOffset = index - dataIn.Data.Count + HalfWin;

                return ret;
            }
            catch (Exception ex)
            {
                // On any exception the points produced before it are returned.
                Console.WriteLine("Error smoothing and downsampling: " + ex.ToString());
                return ret;
            }
        }

        /// <summary>
        /// Saves the last 20 samples into the last window to prepare for the next parsing step
        /// </summary>
        /// <param name="newData"></param>
        private void WriteLastWindow(ASLProcessedData newData)
        {
            try
            {
                // Data count is not greater than or equal to 20
                if ((newData.Data.Count - 20) < 0)
                {
                    // Fewer than 20 samples are written right-aligned, keeping the older entries
                    // in front: 5 samples fill positions 15 to 19.
                    for (int index = 20 - newData.Data.Count, j = 0; j < newData.Data.Count; j++, index++)
                    {
                        for (int i = 0; i < newData.Data.Count; i++)
                        {
                            _lastWindow.Data[index] = newData.Data[j];
                        }
                    }
                }
                else
                {
                    // Otherwise the last 20 samples go to positions 0 to 19 in order. Called from
                    // SmoothAndDownsample, the list already holds the 20 prepended samples, so
                    // this branch is taken there.
                    ushort jj = 0;
                    for (int i = newData.Data.Count - 20; i < newData.Data.Count; i++, jj++)
                    {
                        for (int j = 0; j < newData.Data.Count; j++)
                        {
                            _lastWindow.Data[jj] = newData.Data[i];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger?.LogError("ERROR WRITING LAST WINDOW: " + e.ToString());
            }
        }

        /// <summary>
        /// Converts the processed data into chart data, wrapping the X index at the chart length.
        /// </summary>
        /// <param name="dataIn"></param>
        /// <returns></returns>
        private ASLProcessedChartData GetChartData(ASLProcessedData dataIn)
        {
            ASLProcessedChartData chartData = new ASLProcessedChartData();

            // When the batch reaches the chart end, X runs from _currIndex to _chartLength - 1,
            // then _currIndex becomes the overflow and the rest restart at X 0. Example: length
            // 100, index 95 and 10 points give X 95 to 99, then index 5 and X 0 to 4.
            if ((_currIndex + dataIn.Data.Count) >= _chartLength)
            {
                int i = 0;
                for (int j = _currIndex; j < _chartLength; ++j, ++i)
                {
                    ProcessedChartData d = new ProcessedChartData(dataIn.Data[i]);
                    d.X = j;
                    chartData.ChartData.Add(d);
                }
                _currIndex += (dataIn.Data.Count - _chartLength);
                for (int j = 0; j < _currIndex; ++j, ++i)
                {
                    ProcessedChartData d = new ProcessedChartData(dataIn.Data[i]);
                    d.X = j;
                    chartData.ChartData.Add(d);
                }
            }
            else
            {
                // Otherwise X continues from _currIndex and the index moves past the batch.
                for (int j = _currIndex; j < _currIndex + dataIn.Data.Count; ++j)
                {
                    ProcessedChartData d = new ProcessedChartData(dataIn.Data[j - _currIndex]);
                    d.X = j;
                    chartData.ChartData.Add(d);
                }
                _currIndex += dataIn.Data.Count;
            }

            // A single zero-time point is kept, but when two or more exist, all points with Time
            // exactly 0 are removed, scanning backwards so a removal does not shift entries not
            // yet visited.
            var rem = chartData.ChartData.Where(data => data.Time == 0).Count();
            if (rem > 1)
            {
                for (int i = chartData.ChartData.Count() - 1; i >= 0; i--)
                {
                    if (chartData.ChartData[i].Time == 0)
                        chartData.ChartData.RemoveAt(i);
                }
            }

            return chartData;
        }

        /// <summary>
        /// Shifts the _buffer so that it starts at volMaxIndex
        /// </summary>
        /// <param name="volMaxIndex"></param>
        private void ShiftBuffer(int volMaxIndex)
        {
            try
            {
                // Keeps entries from volMaxIndex onward, so 40 entries and index 30 leave 10. An
                // index outside 0 to the count makes the copy throw; the exception is caught,
                // logged, and _buffer is left as it was.
                RawData[] shiftBuffer = new RawData[_buffer.Count() - volMaxIndex];
                Array.Copy(_buffer.ToArray(), volMaxIndex, shiftBuffer, 0, shiftBuffer.Length);
                _buffer = shiftBuffer.ToList();
            }
            catch
            {
                _logger.LogError("Error shifting buffer! buffer length: " + _buffer.Count().ToString() + " volMaxIndex: " + volMaxIndex.ToString());
            }
        }

        private static int _sampleOffset = 0; 
        
        // Smoothing coefficients used in SmoothAndDownsample
        static readonly double[,] g = new double[,] {
            {0.04472049689441,	0.0231350774829035},
            {-0.0248447204968943,	0.0027605244996549},
            {-0.0500163452108531,	-0.0119105405146595},
            {-0.0431513566525007,	-0.0215118384454769},
            {-0.0151529719439263,	-0.0266770901782344},
            {0.0245293540757264,	-0.028040016598369},
            {0.0678999288502586,	-0.026234338591318},
            {0.108416822106417,  	-0.0218937770425185},
            {0.140991865853893,  	-0.0156520528374075},
            {0.161990654385324,  	-0.00814288686142234},
            {0.169232544276292,  	-1.79514311827509E-18},
            {0.161990654385324,     0.00814288686142234},
            {0.140991865853893,     0.0156520528374075},
            {0.108416822106417,     0.0218937770425185},
            {0.0678999288502586,    0.026234338591318},
            {0.0245293540757264,    0.028040016598369},
            {-0.0151529719439263,	0.0266770901782344},
            {-0.0431513566525008,   0.0215118384454769},
            {-0.0500163452108532,   0.0119105405146595},
            {-0.0248447204968944,   -0.00276052449965492},
            {0.04472049689441,	-0.0231350774829036}
        };

        private static int breathCount = 0;
        
        /// <summary>
        /// Step between smoothed outputs; 1 keeps every input point.
        /// </summary>
        int _downsampleFactor = 1;
        
        /// <summary>
        /// Next X position on the wrapping chart, advanced by GetChartData.
        /// </summary>
        int _currIndex = 0;
        
        readonly double _breathStartVolThreshold = 4.0;
        readonly double _expStartVolumeThreshold = 4.0;
        
        // This gets filled in the constructor.
        private ASLProcessedData _lastWindow = new ASLProcessedData();
        
        // This is a container of type LungData, this is data that comes from the ISL
        private LimitedFifo<LungData> _graphData = new LimitedFifo<LungData>();
        
        /// <summary>
        /// Previous point's volumes and time, used by ProcessChartData's flow calculation.
        /// </summary>
        private double _lastModelVolume = 0;
        private double _lastSeconds = 0;
        private double _lastPistonVolume = 0;
        
        private string _currBreathRate = "";

        #region NonCommentable
        /// <summary>
        /// Previous packet's total piston volume and time in seconds for Process's flow; offsetTime
        /// stays at -1 until the first packet.
        /// </summary>
        private double lastVolume = 0;
        private float lastTime = 0;
        private double incTime = 0;
        private float decValueBy = 500;
        public float lastLoopTime = 0;
        private double offsetTime = -1;
        #endregion

        //PipeLines Variables
        private List<VarsForAnalysis> _varsForAnalysisChart;
        private List<VarsForAnalysis> _varsForAnalysisLiveData;
        private bool _processData;
        private SemaphoreSlim processedDataLock = new SemaphoreSlim(1, 1);
        double LTTEMP = 0;////loop time Live

        private int numberOfDataReceived = 0;
    }
}
