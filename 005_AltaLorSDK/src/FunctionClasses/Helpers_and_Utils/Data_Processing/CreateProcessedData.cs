/*
 * Turns lists of raw samples into processed series. ConvertmLtoL divides the volume fields by
 * 1000. ProcessData, ProcessDataChart and ProcessDataRealtime each build one ProcessedData per raw
 * sample: they pick per-breath VarsForAnalysis, add a pressure-dependent compression volume to the
 * chamber volumes, derive chamber pressures and finite-difference flows, and then call
 * GetVentParams. The chart and realtime paths then scale volumes and flows through
 * PerformVolumeConversions, whose factor methods read the static BarometricPressure and
 * AmbientTemp that the processing loops set. The first sample of a call takes its flow from static
 * previous-volume fields left by the prior call, so the order of calls across chunks matters.
 */
#nullable disable
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.PipeLines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing
{
  public static class CreateProcessedData
  {
    /// <summary>
    /// Table of 21 rows of two values each; the constant F holds the same row count.
    /// </summary>
    private static readonly double[,] ButterworthCoefficients = new double[21, 2]
        {
          {
            0.04472049689441,
            0.0231350774829035
          },
          {
            -0.0248447204968943,
            0.0027605244996549
          },
          {
            -0.0500163452108531,
            -0.0119105405146595
          },
          {
            -0.0431513566525007,
            -0.0215118384454769
          },
          {
            -0.0151529719439263,
            -0.0266770901782344
          },
          {
            0.0245293540757264,
            -0.028040016598369
          },
          {
            0.0678999288502586,
            -0.026234338591318
          },
          {
            0.108416822106417,
            -0.0218937770425185
          },
          {
            0.140991865853893,
            -0.0156520528374075
          },
          {
            0.161990654385324,
            -0.00814288686142234
          },
          {
            0.169232544276292,
            -1.79514311827509E-18
          },
          {
            0.161990654385324,
            0.00814288686142234
          },
          {
            0.140991865853893,
            0.0156520528374075
          },
          {
            0.108416822106417,
            0.0218937770425185
          },
          {
            0.0678999288502586,
            0.026234338591318
          },
          {
            0.0245293540757264,
            0.028040016598369
          },
          {
            -0.0151529719439263,
            0.0266770901782344
          },
          {
            -0.0431513566525008,
            0.0215118384454769
          },
          {
            -0.0500163452108532,
            0.0119105405146595
          },
          {
            -0.0248447204968944,
            -0.00276052449965492
          },
          {
            0.04472049689441,
            -0.0231350774829036
          }
        };
    /// <summary>
    /// Previous-sample TotalVolume, Chamber1Volume and Chamber2Volume, in the ×1000 units stored on
    /// ProcessedData, shared by ProcessData and ProcessDataChart. They persist between calls, so
    /// the first non-zero-time sample of a call takes its flow from the last sample of whichever of
    /// these two methods ran before it.
    /// </summary>
    private static double _lastTotalVolume = 0.0;
    private static double _lastChamber1Volume = 0.0;
    private static double _lastChamber2Volume = 0.0;
    /// <summary>
    /// The same carried-over volumes, used only by ProcessDataRealtime and kept apart from the
    /// three fields above.
    /// </summary>
    private static double _lastTotalVolumeRealtime = 0.0;
    private static double _lastChamber1VolumeRealtime = 0.0;
    private static double _lastChamber2VolumeRealtime = 0.0;
    /// <summary>
    /// Every processing method sets these from the Pbaro and GasTemp of the most recently chosen
    /// VarsForAnalysis. The factor formulas treat them as kPa and degrees Celsius, and they must be
    /// set before PerformVolumeConversions runs or a Get...FactorArray method is called directly.
    /// </summary>
    public static double BarometricPressure = 0.0;
    public static double AmbientTemp = 0.0;
    /// <summary>
    /// F equals the row count of ButterworthCoefficients, and HalfWin equals (F - 1) / 2.
    /// </summary>
    private const short F = 21;
    private const int HalfWin = 10;

    /// <summary>
    /// Returns new RawData copies with Chamber1Volume, Chamber2Volume, TotalVolume and TidalVolume
    /// divided by 1000, so 500 becomes 0.5; the other copied fields keep their values and the input
    /// list is only read. The method contains no await, so the returned task is already complete.
    /// </summary>
    public static async Task<List<AltaLor.SDK.DataModels.ASLData.RawData>> ConvertmLtoL(
      List<AltaLor.SDK.DataModels.ASLData.RawData> buffer)
    {
      List<AltaLor.SDK.DataModels.ASLData.RawData> rawDataList = new List<AltaLor.SDK.DataModels.ASLData.RawData>();
      for (int index = 0; index < buffer.Count; ++index)
        rawDataList.Add(new AltaLor.SDK.DataModels.ASLData.RawData()
        {
          Time = buffer[index].Time,
          AirwayPressure = buffer[index].AirwayPressure,
          MusclePressure = buffer[index].MusclePressure,
          TrachealPressure = buffer[index].TrachealPressure,
          Chamber1Volume = buffer[index].Chamber1Volume / 1000.0,
          Chamber2Volume = buffer[index].Chamber2Volume / 1000.0,
          TotalVolume = buffer[index].TotalVolume / 1000.0,
          TidalVolume = buffer[index].TidalVolume / 1000.0,
          Chamber1Pressure = buffer[index].Chamber1Pressure,
          Chamber2Pressure = buffer[index].Chamber2Pressure,
          Flow = buffer[index].Flow,
          BreathFileNumber = buffer[index].BreathFileNumber,
          Aux1 = buffer[index].Aux1,
          Aux2 = buffer[index].Aux2,
          OxygenSensor = buffer[index].OxygenSensor,
          ChestCompression = buffer[index].ChestCompression,
          chestCompressionConfig = buffer[index].chestCompressionConfig,
          ChangeOver = buffer[index].ChangeOver
        });
      return rawDataList;
    }

    /// <summary>
    /// Analysis path: builds one ProcessedData per raw sample, fills volumes, pressures and flows,
    /// smooths TotalFlow and adds the vent values through GetVentParams. vars is dereferenced for
    /// every sample, so varsForAnalysis needs at least one entry.
    /// </summary>
    public static Task<ASLProcessedData> ProcessData(
      List<AltaLor.SDK.DataModels.ASLData.RawData> data,
      List<VarsForAnalysis> varsForAnalysis,
      ushort volumeConversion)
    {
      List<int> breathSegmentIndices = new List<int>();
      double currentBreathNum = -1.0;
      VarsForAnalysis vars = null;
      double deadspacePlusURC = 0.0;
      double kPaConversionFactor = 10.1971621;
      double parasiticCompliance = 0.0;
      double c1 = 0.0;
      double c2 = 0.0;
      double r1In = 0.0;
      double r1Out = 0.0;
      double r2In = 0.0;
      double r2Out = 0.0;
      double pBaroCmH2O = 0.0;
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedDataList = new List<AltaLor.SDK.DataModels.ASLData.ProcessedData>();
      // The switch is on a constant, so the moving-average branch is the one that runs; both
      // branches add exactly data.Count entries, which keeps processedDataList index-aligned with
      // data for the loop below.
      switch (PressureFilters.MOVINGAVERAGE)
      {
        case PressureFilters.NONE:
          for (int index = 0; index < data.Count; ++index)
            processedDataList.Add(new AltaLor.SDK.DataModels.ASLData.ProcessedData()
            {
              AirwayPressure = data[index].AirwayPressure
            });
          break;
        case PressureFilters.MOVINGAVERAGE:
          // 11-point centred smoothing; the returned array has one value per input sample.
          double[] filteredAirwayPressure = CreateProcessedData.MovingAverageFilter(data.Select(x => x.AirwayPressure).ToList(), 11);
          for (int index = 0; index < filteredAirwayPressure.Length; ++index)
            processedDataList.Add(new AltaLor.SDK.DataModels.ASLData.ProcessedData()
            {
              AirwayPressure = filteredAirwayPressure[index]
            });
          break;
      }
      for (int index = 0; index < data.Count; ++index)
      {
        double time = data[index].Time;
        double breathFileNumber = data[index].BreathFileNumber;
        double airwayPressure = data[index].AirwayPressure;
        double chamber1Pressure = data[index].Chamber1Pressure;
        double chamber2Pressure = data[index].Chamber2Pressure;
        double musclePressure = data[index].MusclePressure;
        double trachealPressure = data[index].TrachealPressure;
        double chamber1Volume = data[index].Chamber1Volume;
        double chamber2Volume = data[index].Chamber2Volume;
        double rawVent = chamber1Volume + chamber2Volume;
        double tidalVolume = data[index].TidalVolume;
        if (varsForAnalysis.Count > 0)
        {
          // Parameters are looked up again only on the first sample or when the breath number
          // changes; a breath number with no matching BreathFileNum falls back to the first entry,
          // which then stays current for that breath.
          if (breathFileNumber != currentBreathNum || vars == null)
          {
            VarsForAnalysis newVarsForAnalysis = varsForAnalysis.FirstOrDefault(var => var.BreathFileNum == breathFileNumber) ?? varsForAnalysis.First();
            if (newVarsForAnalysis != null)
            {
              vars = newVarsForAnalysis;
              currentBreathNum = breathFileNumber;
              // Per-breath constants: parasiticCompliance = (CylinderDeadspace + URC) / (Pbaro ×
              // 0.0203946), added to both CLeft and CRight, and pBaroCmH2O converts Pbaro from kPa
              // to cmH2O, e.g. 101.325 × 10.1971621 ≈ 1033.2.
              deadspacePlusURC = newVarsForAnalysis.CylinderDeadspace + newVarsForAnalysis.URC;
              parasiticCompliance = deadspacePlusURC / (newVarsForAnalysis.Pbaro * 0.0203946);
              c1 = newVarsForAnalysis.CLeft + parasiticCompliance;
              c2 = newVarsForAnalysis.CRight + parasiticCompliance;
              r1In = newVarsForAnalysis.RLeftIn;
              r1Out = newVarsForAnalysis.RLeftOut;
              r2In = newVarsForAnalysis.RRightIn;
              r2Out = newVarsForAnalysis.RRightOut;
              pBaroCmH2O = newVarsForAnalysis.Pbaro * kPaConversionFactor;
              // Publishes this breath's gas temperature and barometric pressure for the
              // conversion-factor methods.
              CreateProcessedData.AmbientTemp = newVarsForAnalysis.GasTemp;
              CreateProcessedData.BarometricPressure = newVarsForAnalysis.Pbaro;
            }
          }
        }
        double chamber1VolRatio = 0.0;
        // Flows are ΔV / dT with dT = SamplePeriod / 60. For example, SamplePeriod 0.01 gives dT ≈
        // 0.000167, and a stored-volume step of 0.5 (0.0005 after dividing by 1000) gives a flow
        // of 3.0.
        double dT = vars.SamplePeriod / 60.0;
        processedDataList[index].Time = time;
        processedDataList[index].BreathFileNumber = breathFileNumber;
        processedDataList[index].AirwayPressure = airwayPressure;
        processedDataList[index].MusclePressure = musclePressure;
        // Compression volume: deadspace, URC and chamber gas scaled by airway pressure over
        // barometric pressure. Example: deadspacePlusURC 2.0, rawVent 0.5, airway pressure 20 and
        // pBaroCmH2O 1033.2 give 2.5 × 0.019357 ≈ 0.0484.
        double volInFRC = (deadspacePlusURC + rawVent) * (processedDataList[index].AirwayPressure / pBaroCmH2O);
        // A zero raw volume forces TotalVolume and TidalVolume to 0 and drops the compression
        // term. Otherwise the sums are stored ×1000, e.g. (0.5 + 0.0484) × 1000 = 548.4.
        if (rawVent == 0.0)
        {
          processedDataList[index].TotalVolume = 0.0;
          processedDataList[index].TidalVolume = 0.0;
        }
        else
        {
          processedDataList[index].TotalVolume = (rawVent + volInFRC) * 1000.0;
          processedDataList[index].TidalVolume = (tidalVolume + volInFRC) * 1000.0;
        }
        // The ratio is only taken when rawVent is not zero. A zero rawVent leaves both chamber
        // volumes without the compression term.
        chamber1VolRatio = rawVent == 0.0 ? 0.0 : chamber1Volume / rawVent;
        // Chamber 1 takes its fraction of rawVent as its share of volInFRC and chamber 2 takes the
        // rest, so with rawVent non-zero the two chamber volumes add up to TotalVolume. Example:
        // chamber volumes 0.3 and 0.2 give a ratio of 0.6, then 329.04 and 219.36, which sum to
        // 548.4.
        processedDataList[index].Chamber1Volume = (chamber1VolRatio * volInFRC + chamber1Volume) * 1000.0;
        processedDataList[index].Chamber2Volume = rawVent == 0.0 ? chamber2Volume * 1000.0 : (volInFRC - chamber1VolRatio * volInFRC + chamber2Volume) * 1000.0;
        // Chamber pressure = stored chamber volume / (CLeft or CRight plus parasiticCompliance) +
        // muscle pressure; e.g. 329.04 / 20 + 5 = 21.452.
        processedDataList[index].Chamber1Pressure = processedDataList[index].Chamber1Volume / c1 + musclePressure;
        processedDataList[index].Chamber2Pressure = processedDataList[index].Chamber2Volume / c2 + musclePressure;
        // A sample with Time 0 is differenced against element 0 of this call, so a first sample at
        // Time 0 gets zero flow. Every other sample is differenced against the previous volumes in
        // the static fields, and for the first sample of a call those come from the previous call.
        if (processedDataList[index].Time == 0.0 || processedDataList[index].Time == 0.0)
        {
          processedDataList[index].TotalFlow = 1.0 / dT * (processedDataList[index].TotalVolume / 1000.0 - processedDataList[0].TotalVolume / 1000.0);
          processedDataList[index].Chamber1Flow = 1.0 / dT * (processedDataList[index].Chamber1Volume / 1000.0 - processedDataList[0].Chamber1Volume / 1000.0);
          processedDataList[index].Chamber2Flow = 1.0 / dT * (processedDataList[index].Chamber2Volume / 1000.0 - processedDataList[0].Chamber2Volume / 1000.0);
        }
        else
        {
          processedDataList[index].TotalFlow = 1.0 / dT * (processedDataList[index].TotalVolume / 1000.0 - CreateProcessedData._lastTotalVolume / 1000.0);
          processedDataList[index].Chamber1Flow = 1.0 / dT * (processedDataList[index].Chamber1Volume / 1000.0 - CreateProcessedData._lastChamber1Volume / 1000.0);
          processedDataList[index].Chamber2Flow = 1.0 / dT * (processedDataList[index].Chamber2Volume / 1000.0 - CreateProcessedData._lastChamber2Volume / 1000.0);
        }
        // Saved after each sample so that the next sample, or the first sample of the next call,
        // can difference against it.
        CreateProcessedData._lastTotalVolume = processedDataList[index].TotalVolume;
        CreateProcessedData._lastChamber1Volume = processedDataList[index].Chamber1Volume;
        CreateProcessedData._lastChamber2Volume = processedDataList[index].Chamber2Volume;
      }
      // Only TotalFlow is smoothed after the loop; the chamber flows keep their raw differences,
      // and GetVentParams derives VentFlow from TotalVolume, not from this smoothed flow.
      double[] filteredTotalFlow = CreateProcessedData.MovingAverageFilter(processedDataList.Select(x => x.TotalFlow).ToList(), 11);
      for (int index = 0; index < filteredTotalFlow.Length; ++index)
        processedDataList[index].TotalFlow = filteredTotalFlow[index];
      CreateProcessedData.GetVentParams(processedDataList, vars);
      return Task.FromResult<ASLProcessedData>(new ASLProcessedData(processedDataList));
    }

    /// <summary>
    /// Chart path: the same per-sample computation as ProcessData, except that airway pressure goes
    /// through MovingAverageFilterChart, TotalFlow is not smoothed, and volumes and flows are
    /// finally scaled by PerformVolumeConversions according to volumeConversion. It shares the
    /// static previous-volume fields with ProcessData.
    /// </summary>
    public static Task<ASLProcessedData> ProcessDataChart(
      List<AltaLor.SDK.DataModels.ASLData.RawData> data,
      List<VarsForAnalysis> varsForAnalysis,
      ushort volumeConversion)
    {
      List<int> breathSegmentIndices = new List<int>();
      double currentBreathNum = -1.0;
      VarsForAnalysis vars = null;
      double deadspacePlusURC = 0.0;
      double kPaConversionFactor = 10.1971621;
      double parasiticCompliance = 0.0;
      double c1 = 0.0;
      double c2 = 0.0;
      double r1In = 0.0;
      double r1Out = 0.0;
      double r2In = 0.0;
      double r2Out = 0.0;
      double pBaroCmH2O = 0.0;
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedDataList = new List<AltaLor.SDK.DataModels.ASLData.ProcessedData>();
      // Constant switch: only the MOVINGAVERAGE branch runs, and it adds data.Count entries.
      switch (PressureFilters.MOVINGAVERAGE)
      {
        case PressureFilters.NONE:
          for (int index = 0; index < data.Count; ++index)
            processedDataList.Add(new AltaLor.SDK.DataModels.ASLData.ProcessedData()
            {
              AirwayPressure = data[index].AirwayPressure
            });
          break;
        case PressureFilters.MOVINGAVERAGE:
          double[] filteredAirwayPressure = CreateProcessedData.MovingAverageFilterChart(data.Select(x => x.AirwayPressure).ToList(), 11);
          for (int index = 0; index < filteredAirwayPressure.Length; ++index)
            processedDataList.Add(new AltaLor.SDK.DataModels.ASLData.ProcessedData()
            {
              AirwayPressure = filteredAirwayPressure[index]
            });
          break;
      }
      for (int index = 0; index < data.Count; ++index)
      {
        double time = data[index].Time;
        double breathFileNumber = data[index].BreathFileNumber;
        double airwayPressure = data[index].AirwayPressure;
        double chamber1Pressure = data[index].Chamber1Pressure;
        double chamber2Pressure = data[index].Chamber2Pressure;
        double musclePressure = data[index].MusclePressure;
        double trachealPressure = data[index].TrachealPressure;
        double chamber1Volume = data[index].Chamber1Volume;
        double chamber2Volume = data[index].Chamber2Volume;
        double rawVent = chamber1Volume + chamber2Volume;
        double tidalVolume = data[index].TidalVolume;
        if (varsForAnalysis.Count > 0)
        {
          // Same lookup rule as ProcessData: the matching BreathFileNum, or else the first entry.
          if (breathFileNumber != currentBreathNum || vars == null)
          {
            VarsForAnalysis newVarsForAnalysis = varsForAnalysis.FirstOrDefault(var => var.BreathFileNum == breathFileNumber) ?? varsForAnalysis.First();
            if (newVarsForAnalysis != null)
            {
              vars = newVarsForAnalysis;
              currentBreathNum = breathFileNumber;
              deadspacePlusURC = newVarsForAnalysis.CylinderDeadspace + newVarsForAnalysis.URC;
              parasiticCompliance = deadspacePlusURC / (newVarsForAnalysis.Pbaro * 0.0203946);
              c1 = newVarsForAnalysis.CLeft + parasiticCompliance;
              c2 = newVarsForAnalysis.CRight + parasiticCompliance;
              r1In = newVarsForAnalysis.RLeftIn;
              r1Out = newVarsForAnalysis.RLeftOut;
              r2In = newVarsForAnalysis.RRightIn;
              r2Out = newVarsForAnalysis.RRightOut;
              pBaroCmH2O = newVarsForAnalysis.Pbaro * kPaConversionFactor;
              CreateProcessedData.BarometricPressure = newVarsForAnalysis.Pbaro;
              CreateProcessedData.AmbientTemp = newVarsForAnalysis.GasTemp;
            }
          }
        }
        double chamber1VolRatio = 0.0;
        double dT = vars.SamplePeriod / 60.0;
        processedDataList[index].Time = time;
        processedDataList[index].BreathFileNumber = breathFileNumber;
        processedDataList[index].AirwayPressure = airwayPressure;
        processedDataList[index].MusclePressure = musclePressure;
        // Same compression volume and ×1000 scaling as in ProcessData.
        double volInFRC = (deadspacePlusURC + rawVent) * (processedDataList[index].AirwayPressure / pBaroCmH2O);
        if (rawVent == 0.0)
        {
          processedDataList[index].TotalVolume = 0.0;
          processedDataList[index].TidalVolume = 0.0;
        }
        else
        {
          processedDataList[index].TotalVolume = (rawVent + volInFRC) * 1000.0;
          processedDataList[index].TidalVolume = (tidalVolume + volInFRC) * 1000.0;
        }
        // This split keeps Chamber1Volume + Chamber2Volume equal to TotalVolume whenever rawVent
        // is non-zero.
        chamber1VolRatio = rawVent == 0.0 ? 0.0 : chamber1Volume / rawVent;
        processedDataList[index].Chamber1Volume = (chamber1VolRatio * volInFRC + chamber1Volume) * 1000.0;
        processedDataList[index].Chamber2Volume = rawVent == 0.0 ? chamber2Volume * 1000.0 : (volInFRC - chamber1VolRatio * volInFRC + chamber2Volume) * 1000.0;
        // Chamber pressures are taken from the unconverted volumes; PerformVolumeConversions later
        // scales the volumes but leaves these pressures as they are.
        processedDataList[index].Chamber1Pressure = processedDataList[index].Chamber1Volume / c1 + musclePressure;
        processedDataList[index].Chamber2Pressure = processedDataList[index].Chamber2Volume / c2 + musclePressure;
        // A sample at Time 0 is differenced against element 0; every other sample against the
        // static previous volumes shared with ProcessData.
        if (processedDataList[index].Time == 0.0 || processedDataList[index].Time == 0.0)
        {
          processedDataList[index].TotalFlow = 1.0 / dT * (processedDataList[index].TotalVolume / 1000.0 - processedDataList[0].TotalVolume / 1000.0);
          processedDataList[index].Chamber1Flow = 1.0 / dT * (processedDataList[index].Chamber1Volume / 1000.0 - processedDataList[0].Chamber1Volume / 1000.0);
          processedDataList[index].Chamber2Flow = 1.0 / dT * (processedDataList[index].Chamber2Volume / 1000.0 - processedDataList[0].Chamber2Volume / 1000.0);
        }
        else
        {
          processedDataList[index].TotalFlow = 1.0 / dT * (processedDataList[index].TotalVolume / 1000.0 - CreateProcessedData._lastTotalVolume / 1000.0);
          processedDataList[index].Chamber1Flow = 1.0 / dT * (processedDataList[index].Chamber1Volume / 1000.0 - CreateProcessedData._lastChamber1Volume / 1000.0);
          processedDataList[index].Chamber2Flow = 1.0 / dT * (processedDataList[index].Chamber2Volume / 1000.0 - CreateProcessedData._lastChamber2Volume / 1000.0);
        }
        CreateProcessedData._lastTotalVolume = processedDataList[index].TotalVolume;
        CreateProcessedData._lastChamber1Volume = processedDataList[index].Chamber1Volume;
        CreateProcessedData._lastChamber2Volume = processedDataList[index].Chamber2Volume;
      }
      // GetVentParams has to run before PerformVolumeConversions. Vent volume and flow are derived
      // from the unconverted TotalVolume and are then scaled by the same per-sample factor as the
      // other volumes and flows.
      CreateProcessedData.GetVentParams(processedDataList, vars);
      CreateProcessedData.PerformVolumeConversions(processedDataList, volumeConversion);
      return Task.FromResult<ASLProcessedData>(new ASLProcessedData(processedDataList));
    }

    /// <summary>
    /// Realtime variant. It keeps its own previous-volume state so that it does not interfere with
    /// the chart and analysis paths. It applies no pressure filtering, and its breath lookup falls
    /// back to the first entry only when no parameters have been chosen yet.
    /// </summary>
    public static async Task<ASLProcessedData> ProcessDataRealtime(
      List<AltaLor.SDK.DataModels.ASLData.RawData> data,
      List<VarsForAnalysis> varsForAnalysis,
      ushort volumeConversion)
    {
      List<int> BreathSegmentIndices = new List<int>();
      double _currentBreathNum = -1.0;
      VarsForAnalysis currVarsForAnalysis = null;
      double deadspacePlusURC = 0.0;
      double kPaConversionFactor = 10.1971621;
      double parasiticCompliance = 0.0;
      double C1 = 0.0;
      double C2 = 0.0;
      double R1in = 0.0;
      double R1out = 0.0;
      double R2in = 0.0;
      double R2out = 0.0;
      double volInFRC_L = 0.0;
      double pBaro_cmH2O = 0.0;
      // The filter is fixed to NONE, so processedData starts with the raw airway pressures, and
      // the loop below does not overwrite them.
      CreateProcessedData.PressureFilters chosenFilter = PressureFilters.NONE;
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedData = new List<AltaLor.SDK.DataModels.ASLData.ProcessedData>();
      switch (chosenFilter)
      {
        case PressureFilters.NONE:
          for (int i = 0; i < data.Count<AltaLor.SDK.DataModels.ASLData.RawData>(); ++i)
            processedData.Add(new AltaLor.SDK.DataModels.ASLData.ProcessedData()
            {
              AirwayPressure = data[i].AirwayPressure
            });
          break;
        case PressureFilters.MOVINGAVERAGE:
          double[] filteredAirwayPressure = CreateProcessedData.MovingAverageFilter(data.Select(x => x.AirwayPressure).ToList(), 11);
          for (int j = 0; j < filteredAirwayPressure.Length; ++j)
            processedData.Add(new AltaLor.SDK.DataModels.ASLData.ProcessedData()
            {
              AirwayPressure = filteredAirwayPressure[j]
            });
          break;
      }
      for (int i = 0; i < data.Count<AltaLor.SDK.DataModels.ASLData.RawData>(); ++i)
      {
        double time = data[i].Time;
        double breathFileNumber = data[i].BreathFileNumber;
        double airwayPressure = data[i].AirwayPressure;
        double chamber1Pressure = data[i].Chamber1Pressure;
        double chamber2Pressure = data[i].Chamber2Pressure;
        double musclePressure = data[i].MusclePressure;
        double trachealPressure = data[i].TrachealPressure;
        double chamber1Volume = data[i].Chamber1Volume;
        double chamber2Volume = data[i].Chamber2Volume;
        double rawVent = chamber1Volume + chamber2Volume;
        double tidalVolume = data[i].TidalVolume;
        // When no entry matches and parameters already exist, the lookup yields null. The previous
        // parameters stay in use and _currentBreathNum is not updated, so the lookup runs again on
        // each later sample of that breath.
        if (breathFileNumber != _currentBreathNum)
        {
          VarsForAnalysis newVarsForAnalysis = varsForAnalysis.FirstOrDefault(var => var.BreathFileNum == breathFileNumber) ?? (currVarsForAnalysis == null ? varsForAnalysis.FirstOrDefault() : null);
          if (newVarsForAnalysis != null)
          {
            currVarsForAnalysis = newVarsForAnalysis;
            _currentBreathNum = breathFileNumber;
            deadspacePlusURC = newVarsForAnalysis.CylinderDeadspace + newVarsForAnalysis.URC;
            parasiticCompliance = deadspacePlusURC / (newVarsForAnalysis.Pbaro * 0.0203946);
            C1 = newVarsForAnalysis.CLeft + parasiticCompliance;
            C2 = newVarsForAnalysis.CRight + parasiticCompliance;
            R1in = newVarsForAnalysis.RLeftIn;
            R1out = newVarsForAnalysis.RLeftOut;
            R2in = newVarsForAnalysis.RRightIn;
            R2out = newVarsForAnalysis.RRightOut;
            pBaro_cmH2O = newVarsForAnalysis.Pbaro * kPaConversionFactor;
            CreateProcessedData.BarometricPressure = newVarsForAnalysis.Pbaro;
            CreateProcessedData.AmbientTemp = newVarsForAnalysis.GasTemp;
          }
        }
        double chamber1VolRatio = 0.0;
        // currVarsForAnalysis is dereferenced on every sample, so the first sample must find
        // parameters, which needs a non-empty varsForAnalysis.
        double dT = currVarsForAnalysis.SamplePeriod / 60.0;
        processedData[i].Time = time;
        processedData[i].BreathFileNumber = breathFileNumber;
        processedData[i].MusclePressure = musclePressure;
        volInFRC_L = (deadspacePlusURC + rawVent) * (processedData[i].AirwayPressure / pBaro_cmH2O);
        // Unlike the other paths, a sample at Time 0 also has all its volumes zeroed, and a zero
        // rawVent zeroes the chamber volumes as well. For those samples Chamber1Pressure and
        // Chamber2Pressure reduce to musclePressure.
        if (rawVent == 0.0 || processedData[i].Time == 0.0)
        {
          processedData[i].TotalVolume = 0.0;
          processedData[i].TidalVolume = 0.0;
          processedData[i].Chamber1Volume = 0.0;
          processedData[i].Chamber2Volume = 0.0;
        }
        else
        {
          processedData[i].TotalVolume = (rawVent + volInFRC_L) * 1000.0;
          processedData[i].TidalVolume = (tidalVolume + volInFRC_L) * 1000.0;
          chamber1VolRatio = chamber1Volume / rawVent;
          processedData[i].Chamber1Volume = (chamber1VolRatio * volInFRC_L + chamber1Volume) * 1000.0;
          processedData[i].Chamber2Volume = (volInFRC_L - chamber1VolRatio * volInFRC_L + chamber2Volume) * 1000.0;
        }
        processedData[i].Chamber1Pressure = processedData[i].Chamber1Volume / C1 + musclePressure;
        processedData[i].Chamber2Pressure = processedData[i].Chamber2Volume / C2 + musclePressure;
        // At Time 0 the flow is differenced against element 0; otherwise it is differenced against
        // the realtime-only static volumes, which for the first sample are carried over from the
        // previous realtime call.
        if (processedData[i].Time == 0.0)
        {
          processedData[i].TotalFlow = 1.0 / dT * (processedData[i].TotalVolume / 1000.0 - processedData[0].TotalVolume / 1000.0);
          processedData[i].Chamber1Flow = 1.0 / dT * (processedData[i].Chamber1Volume / 1000.0 - processedData[0].Chamber1Volume / 1000.0);
          processedData[i].Chamber2Flow = 1.0 / dT * (processedData[i].Chamber2Volume / 1000.0 - processedData[0].Chamber2Volume / 1000.0);
        }
        else
        {
          processedData[i].TotalFlow = 1.0 / dT * (processedData[i].TotalVolume / 1000.0 - CreateProcessedData._lastTotalVolumeRealtime / 1000.0);
          processedData[i].Chamber1Flow = 1.0 / dT * (processedData[i].Chamber1Volume / 1000.0 - CreateProcessedData._lastChamber1VolumeRealtime / 1000.0);
          processedData[i].Chamber2Flow = 1.0 / dT * (processedData[i].Chamber2Volume / 1000.0 - CreateProcessedData._lastChamber2VolumeRealtime / 1000.0);
        }
        // Chest-compression and CPR display values are copied through unchanged.
        processedData[i].ChestCompression = data[i].ChestCompression;
        processedData[i].DisplayAvgCPRDepth = data[i].DisplayAvgCPRDepth;
        processedData[i].DisplayAvgCPRFrequency = data[i].DisplayAvgCPRFrequency;
        processedData[i].ChangeOver = data[i].ChangeOver;
        if (processedData[i].chestCompressionConfig != null)
          processedData[i].chestCompressionConfig = data[i].chestCompressionConfig;
        CreateProcessedData._lastTotalVolumeRealtime = processedData[i].TotalVolume;
        CreateProcessedData._lastChamber1VolumeRealtime = processedData[i].Chamber1Volume;
        CreateProcessedData._lastChamber2VolumeRealtime = processedData[i].Chamber2Volume;
      }
      // Vent values are derived from the unconverted volumes first, and unit conversion follows,
      // in that order.
      CreateProcessedData.GetVentParams(processedData, currVarsForAnalysis);
      CreateProcessedData.PerformVolumeConversions(processedData, volumeConversion);
      return new ASLProcessedData(processedData);
    }

    /// <summary>
    /// Adds VentVolume, VentFlow and VentPressure to each sample in place. With ventCompliance 0,
    /// VentVolume equals TotalVolume. VentFlow differences consecutive VentVolume values within
    /// this list only: the first is 0, with nothing carried from earlier calls. VentPressure adds
    /// VentFlow × resistance / 60 to airway pressure, so a VentFlow of 3.0 gives 0.05 above airway
    /// pressure. vars must be non-null because dT comes from its SamplePeriod.
    /// </summary>
    private static void GetVentParams(
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedData,
      VarsForAnalysis vars)
    {
      double ventCompliance = 0.0;
      double lastVentVolume = 0.0;
      double inspResistance = 1.0;
      double expResistance = 1.0;
      double dT = vars.SamplePeriod / 60.0;
      for (int index = 0; index < processedData.Count; ++index)
      {
        processedData[index].VentVolume = ventCompliance * processedData[index].AirwayPressure + processedData[index].TotalVolume;
        if (index > 0)
          processedData[index].VentFlow = 1.0 / dT * (processedData[index].VentVolume / 1000.0 - lastVentVolume / 1000.0);
        else
          processedData[index].VentFlow = 0.0;
        // Negative flow uses expResistance and the rest uses inspResistance; with both at 1.0 the
        // two branches give the same value.
        processedData[index].VentPressure = processedData[index].VentFlow < 0.0 ? processedData[index].VentFlow * (expResistance / 60.0) + processedData[index].AirwayPressure : processedData[index].VentFlow * (inspResistance / 60.0) + processedData[index].AirwayPressure;
        lastVentVolume = processedData[index].VentVolume;
      }
    }

    /// <summary>
    /// Casts the ushort to VolumeConversionFactor, and None returns without any change. Otherwise
    /// one of the four Get...FactorArray methods builds a per-sample factor that is multiplied into
    /// the volume and flow fields. A value with no case here leaves the zero-filled array in place,
    /// so ApplyConversion sets those fields to zero.
    /// </summary>
    private static void PerformVolumeConversions(
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedData,
      ushort volumeConversion)
    {
      double[] conversionFactor = new double[processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>()];
      VolumeConversionFactor conversionType = (VolumeConversionFactor)volumeConversion;
      if (conversionType == VolumeConversionFactor.None)
        return;
      switch (conversionType)
      {
        case VolumeConversionFactor.BTPS:
          conversionFactor = CreateProcessedData.GetBTPSFactorArray(processedData);
          break;
        case VolumeConversionFactor.STPD:
          conversionFactor = CreateProcessedData.GetSTPDFactorArray(processedData);
          break;
        case VolumeConversionFactor.SPD_T20:
          conversionFactor = CreateProcessedData.GetSPD_T20FactorArray(processedData);
          break;
        case VolumeConversionFactor.ATPD:
          conversionFactor = CreateProcessedData.GetATPDFactorArray(processedData);
          break;
      }
      CreateProcessedData.ApplyConversion(conversionFactor, processedData);
    }

    /// <summary>
    /// Adds BreathStartVolThreshold + 1 to the TotalVolume of the first sample when its Time is 0,
    /// and, when lastPoint is true, to the last sample as well. It edits the list in place and
    /// returns nothing. ElementAt(0) needs a non-empty list, and with a single element and
    /// lastPoint true that element is raised twice.
    /// </summary>
    private static void GetBreathIndices(
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedData,
      double BreathStartVolThreshold,
      double ExpStartVolumeThreshold,
      bool lastPoint)
    {
      if (processedData.ElementAt<AltaLor.SDK.DataModels.ASLData.ProcessedData>(0).Time == 0.0)
        processedData.ElementAt<AltaLor.SDK.DataModels.ASLData.ProcessedData>(0).TotalVolume += BreathStartVolThreshold + 1.0;
      if (!lastPoint)
        return;
      processedData.ElementAt<AltaLor.SDK.DataModels.ASLData.ProcessedData>(processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>() - 1).TotalVolume += BreathStartVolThreshold + 1.0;
    }

    /// <summary>
    /// Per-sample BTPS factor: absolute pressure in mmHg (airway cmH2O × 0.73555912101 plus Pbaro
    /// kPa × 7.500615613) divided by Pbaro minus 47 mmHg, times 310.15 K over the ambient
    /// temperature in kelvin. Example: Pbaro 101.325 (760 mmHg), airway 0 and AmbientTemp 20 give
    /// 760/713 × 310.15/293.15 ≈ 1.1277.
    /// </summary>
    public static double[] GetBTPSFactorArray(
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedData)
    {
      double[] conversionFactors = new double[processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>()];
      double pBaroMmHg = CreateProcessedData.BarometricPressure * 7.500615613;
      double kelvinOffset = 273.15;
      double bodyTempK = 310.15;
      double waterVapourPressure = 47.0;
      double ambientTempK = CreateProcessedData.AmbientTemp + kelvinOffset;
      for (int index = 0; index < processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>(); ++index)
        conversionFactors[index] = (processedData[index].AirwayPressure * 0.73555912101 + pBaroMmHg) / (pBaroMmHg - waterVapourPressure) * (bodyTempK / ambientTempK);
      return conversionFactors;
    }

    /// <summary>
    /// STPD factor: absolute pressure in mmHg × 273.15 / (ambient kelvin × 760). At 760 mmHg,
    /// airway 0 and 20 °C this gives 273.15 / 293.15 ≈ 0.9318.
    /// </summary>
    public static double[] GetSTPDFactorArray(
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedData)
    {
      double[] conversionFactors = new double[processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>()];
      double pBaroMmHg = CreateProcessedData.BarometricPressure * 7.500615613;
      double kelvinOffset = 273.15;
      double ambientTempK = CreateProcessedData.AmbientTemp + kelvinOffset;
      double standardPressure = 760.0;
      double standardTempK = kelvinOffset;
      for (int index = 0; index < processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>(); ++index)
        conversionFactors[index] = (processedData[index].AirwayPressure * 0.73555912101 + pBaroMmHg) * standardTempK / (ambientTempK * standardPressure);
      return conversionFactors;
    }

    /// <summary>
    /// Same as STPD but referred to 293.15 K, so at 760 mmHg, airway 0 and an AmbientTemp of 20 the
    /// factor comes to 1.0.
    /// </summary>
    public static double[] GetSPD_T20FactorArray(
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedData)
    {
      double[] conversionFactors = new double[processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>()];
      double pBaroMmHg = CreateProcessedData.BarometricPressure * 7.500615613;
      double kelvinOffset = 273.15;
      double ambientTempK = CreateProcessedData.AmbientTemp + kelvinOffset;
      double referenceTempK = 20.0 + kelvinOffset;
      double standardPressure = 760.0;
      for (int index = 0; index < processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>(); ++index)
        conversionFactors[index] = (processedData[index].AirwayPressure * 0.73555912101 + pBaroMmHg) * referenceTempK / (ambientTempK * standardPressure);
      return conversionFactors;
    }

    /// <summary>
    /// ATPD factor: absolute pressure over barometric pressure, which is 1.0 at zero airway
    /// pressure; airway 20 cmH2O (≈ 14.71 mmHg) at 760 mmHg gives ≈ 1.0194.
    /// </summary>
    public static double[] GetATPDFactorArray(
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedData)
    {
      double[] conversionFactors = new double[processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>()];
      double pBaroMmHg = CreateProcessedData.BarometricPressure * 7.500615613;
      for (int index = 0; index < processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>(); ++index)
        conversionFactors[index] = (processedData[index].AirwayPressure * 0.73555912101 + pBaroMmHg) / pBaroMmHg;
      return conversionFactors;
    }

    /// <summary>
    /// Multiplies each listed volume and flow field of sample i by conversionFactor[i] in place, so
    /// conversionFactor needs at least as many entries as the list. Pressures are left as they
    /// were, including the chamber pressures computed from the unconverted volumes.
    /// </summary>
    private static void ApplyConversion(
      double[] conversionFactor,
      List<AltaLor.SDK.DataModels.ASLData.ProcessedData> processedData)
    {
      for (int index = 0; index < processedData.Count<AltaLor.SDK.DataModels.ASLData.ProcessedData>(); ++index)
      {
        processedData[index].VolumeCompInFRC *= conversionFactor[index];
        processedData[index].TotalVolume *= conversionFactor[index];
        processedData[index].TidalVolume *= conversionFactor[index];
        processedData[index].TotalFlow *= conversionFactor[index];
        processedData[index].Chamber1Volume *= conversionFactor[index];
        processedData[index].Chamber2Volume *= conversionFactor[index];
        processedData[index].Chamber1Flow *= conversionFactor[index];
        processedData[index].Chamber2Flow *= conversionFactor[index];
        processedData[index].VentVolume *= conversionFactor[index];
        processedData[index].VentFlow *= conversionFactor[index];
      }
    }

    /// <summary>
    /// Centred smoothing that keeps the input length. Samples 5 to Count−7 average data[i−5..i+5],
    /// with period setting the count and the offsets fixed at 5. Samples 1–4 and Count−6 to Count−2
    /// use shrinking centred windows, and samples 0 and Count−1 are linear extrapolations. Needs at
    /// least three samples because filtered[2] and filtered[Count−3] are read.
    /// </summary>
    private static double[] MovingAverageFilter(List<double> data, int period)
    {
      double[] source = new double[data.Count];
      double[] filtered = new double[data.Count];
      // Example: with 20 samples this loop fills indices 5 to 13, and index 5 averages
      // data[0..10]; the end windows then cover 14 to 18.
      for (int index = 5; index < data.Count - 6; ++index)
      {
        if (index + 5 < data.Count)
          filtered[index] = data.GetRange(index - 5, period).Average();
      }
      // startWindow holds the first 9 samples. Positions at or beyond Count−1 are filled with 0.0,
      // so on short inputs the last sample is replaced by zero in these averages.
      List<double> startWindow = new List<double>();
      for (int index = 0; index < 9; ++index)
      {
        if (index < data.Count - 1)
          startWindow.Add(data[index]);
        else
          startWindow.Add(0.0);
      }
      // Point i averages startWindow[0..2i], a window centred on i; for example, i = 3 averages
      // the first 7 samples.
      for (int index = 1; index < 5; ++index)
      {
        if (filtered.Length - 1 > index && filtered.Length >= index + 1)
          filtered[index] = startWindow.GetRange(0, index * 2 + 1).Average();
      }
      // filtered[0] = 2·filtered[1] − filtered[2], extending the line through points 2 and 1;
      // filtered[1] 5.0 and filtered[2] 4.0 give 6.0.
      filtered[0] = filtered[1] + (filtered[1] - filtered[2]);
      // endWindow holds the last 11 samples in order; when Count < 11 its front is padded with
      // 0.0.
      List<double> endWindow = new List<double>();
      for (int index = 11; index > 0; --index)
      {
        if (data.Count - index >= 0)
          endWindow.Add(data[data.Count - index]);
        else
          endWindow.Add(0.0);
      }
      // Points from Count-6 to Count-2 average 11, 9, 7, 5 and 3 of the trailing samples. The
      // windows all end at Count-1, so each one is centred on its point.
      for (int count = 6; count > 1; --count)
      {
        if (data.Count - count >= 0)
          filtered[data.Count - count] = endWindow.GetRange(12 - count * 2, count * 2 - 1).Average();
      }
      // The same linear extrapolation at the end: 2·filtered[Count−2] − filtered[Count−3].
      if (data.Count - 1 >= 0)
        filtered[data.Count - 1] = filtered[data.Count - 2] - (filtered[data.Count - 3] - filtered[data.Count - 2]);
      return filtered;
    }

    /// <summary>
    /// The same interior, start and end windows as MovingAverageFilter but without the two
    /// extrapolation steps, so filtered[0] and filtered[Count−1] keep their default 0.0.
    /// </summary>
    private static double[] MovingAverageFilterChart(List<double> data, int period)
    {
      double[] source = new double[data.Count];
      double[] filtered = new double[data.Count];
      for (int index = 5; index < data.Count - 6; ++index)
      {
        if (index + 5 < data.Count)
          filtered[index] = data.GetRange(index - 5, period).Average();
      }
      List<double> startWindow = new List<double>();
      for (int index = 0; index < 9; ++index)
      {
        if (index < data.Count - 1)
          startWindow.Add(data[index]);
        else
          startWindow.Add(0.0);
      }
      for (int index = 1; index < 5; ++index)
      {
        if (filtered.Length - 1 > index && filtered.Length >= index + 1)
          filtered[index] = startWindow.GetRange(0, index * 2 + 1).Average();
      }
      List<double> endWindow = new List<double>();
      for (int index = 11; index > 0; --index)
      {
        if (data.Count - index >= 0)
          endWindow.Add(data[data.Count - index]);
        else
          endWindow.Add(0.0);
      }
      for (int count = 6; count > 1; --count)
      {
        if (data.Count - count >= 0)
          filtered[data.Count - count] = endWindow.GetRange(12 - count * 2, count * 2 - 1).Average();
      }
      return filtered;
    }

    /// <summary>
    /// Filter choices read by the airway-pressure switches in the processing methods; those
    /// switches have cases for NONE and MOVINGAVERAGE.
    /// </summary>
    public enum PressureFilters
    {
      NONE,
      MOVINGAVERAGE,
      BUTTERWORTH,
    }
  }
}
