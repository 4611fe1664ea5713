/*
 * Turns rows of a two-dimensional sample array into RawData objects, one per row, reading fixed
 * columns for time, pressures, chamber volumes, tidal volume and auxiliary channels.
 * Previous-sample values live in static fields shared by every instance, so each construction
 * carries on from whatever the last one left, and ResetPrevValues sets them back to zero.
 */
using AltaLor.SDK.PipeLines;
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.DataModels.ASLData;
public class ASLRawData
{
    public List<RawData> Data { get; set; }
    public ASLRawData()
    {
        Data = new List<RawData>();
    }

    //create at start up to prep the display of data. 
    public ASLRawData(int newValues, double[,] dataArray)
    {
        Data = new List<RawData>();
        double ch1Vol, ch2Vol, ch1Pressure, ch2Pressure, tidalVolume, volTotal;
        for (int i = 0; i < newValues; i++)
        {
            RawData data = new RawData();
            data.Time = dataArray[i, 0];
            data.AirwayPressure = dataArray[i, 1];
            data.MusclePressure = dataArray[i, 2];
            data.TrachealPressure = dataArray[i, 3];
            ch1Vol = dataArray[i, 4];
            ch2Vol = dataArray[i, 5];
            ch1Pressure = dataArray[i, 7];
            ch2Pressure = dataArray[i, 8];
            tidalVolume = dataArray[i, 10];
            volTotal = dataArray[i, 6];

            // Column 6 is used only for this check: 500 against 240 plus 250 differs by 10, which
            // is over 5, so a line is written. TotalVolume below still comes from the two chamber
            // columns.
            if (Math.Abs(volTotal - ch1Vol - ch2Vol) > 5)
            {
                Console.WriteLine($"{data.Time} Volume anomaly detected. {volTotal}->{ch1Vol+ch2Vol} total, {tidalVolume} tidal over baseline {prevbaseline}");
            }

            data.Chamber1Volume = ch1Vol;
            data.Chamber2Volume = ch2Vol;
            data.TotalVolume = ch1Vol + ch2Vol;
            data.Chamber1Pressure = ch1Pressure;
            data.Chamber2Pressure = ch2Pressure;
            data.BreathFileNumber = dataArray[i, 9];
            data.Aux1 = dataArray[i, 11];
            data.Aux2 = dataArray[i, 12];
            data.OxygenSensor = dataArray[i, 13];
            // Takes the static prevbaseline, which this class sets only in ResetPrevValues, to 0.
            data.BaseLine = prevbaseline;
            data.TidalVolume = tidalVolume;

            //Set all previous values. 
            pprevVol1 = prevVol1;
            prevVol1 = ch1Vol;
            pprevVol2 = prevVol2;
            prevVol2 = ch2Vol;
            pprevPres1 = prevPres1;
            prevPres1 = ch1Pressure;
            pprevPres2 = prevPres2;
            prevPres2 = ch2Pressure;
            prevTidalVol = tidalVolume;
            Data.Add(data);

        }
    }

    private static double prevVol1 = 0, pprevVol1 = 0, prevVol2 = 0, pprevVol2 = 0;
    private static double prevPres1, pprevPres1, prevPres2, pprevPres2, prevTidalVol, prevbaseline=0;


    public static void ResetPrevValues()
    {
        prevVol1 = 0;
        pprevVol1 = 0;
        prevVol2 = 0;
        pprevVol2 = 0;
        prevPres1 =0;
        pprevPres1 = 0;
        prevPres2 = 0;
        pprevPres2 =0;
        prevTidalVol=0;
        prevbaseline=0;
        
    }
}
