/*
 * Writes simulation readings as rows of a CSV file through CsvHelper, one ExcelHelper record per
 * row. The constructor creates or overwrites the file at extractionPoint with a header row and an
 * all-zero starter row. Each PlotToExcel call then appends one row without a header, taking values
 * either by position from a double array or by id from two VentPatientMechanics collections.
 * Construct the object before appending so the file starts with its header.
 */
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using System.Net.Http.Json;
using AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using CsvHelper.Configuration;

namespace AltaLor.SDK.DataModels.VirtualVentilator.SampleData.RecordGenerator
{
    public class Pulse_Live_Output_Records
    {
        public Pulse_Live_Output_Records(string extractionPoint)
        {
            // The timestamp is left unset here, so the starter row carries whatever ExcelHelper
            // holds by default.
            var records = new List<ExcelHelper>{
                    new ExcelHelper{
                        tidalVolume = 0,
                        respirationRate = 0,
                        meanAirwayPressure = 0,
                        airwayPressure = 0,
                        lungVolume = 0,
                        inspiratoryFlow= 0,
                    },
                };

            // StreamWriter on a path truncates an existing file, so creating a second instance for
            // the same path discards earlier rows.
            using (var writer = new StreamWriter(extractionPoint))
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
            {
                csv.WriteRecords(records);
            }
        }

        /// <summary>
        /// Reads indexes 1 to 6 in order: tidal volume, respiration rate, mean airway pressure,
        /// airway pressure, lung volume and inspiratory flow. Index 0 is never read, and an array
        /// shorter than seven elements throws IndexOutOfRangeException.
        /// </summary>
        public void PlotToExcel(double timestamp, double[] valuesFromPulse, string extractionPoint)
        {

            var records = new List<ExcelHelper>{
                    new ExcelHelper{
                        timestamp = timestamp,
                        tidalVolume = valuesFromPulse[1],
                        respirationRate = valuesFromPulse[2],
                        meanAirwayPressure = valuesFromPulse[3],
                        airwayPressure = valuesFromPulse[4],
                        lungVolume = valuesFromPulse[5],
                        inspiratoryFlow= valuesFromPulse[6],
                    },
                };

            // The header is turned off so repeated appends add only data rows under the
            // constructor's header. The file is opened and closed on every call, and
            // FileMode.Append creates it if it is missing.
            var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false

            };

            // Open the file in append mode
            using (var fileStream = File.Open(extractionPoint, FileMode.Append))
            using (var writer = new StreamWriter(fileStream))
            using (var csv = new CsvWriter(writer, csvConfiguration))
            {
                // Write the records to the file
                csv.WriteRecords(records);
            }
        }

        /// <summary>
        /// Looks up each value by id, three from scalar and three from waveform. Note that
        /// lungVolume is read from the id totalLungVolume. double.Parse uses the current culture,
        /// so the value text must use that culture's decimal separator.
        /// </summary>
        public void PlotToExcel(double timestamp, VentPatientMechanics scalar, VentPatientMechanics waveform, string extractionPoint)
        {

            var records = new List<ExcelHelper>{
                    new ExcelHelper{
                        timestamp = timestamp,
                        tidalVolume = double.Parse(scalar.patientMechanics.Find(entry => entry.id == "tidalVolume").value),
                        respirationRate = double.Parse(scalar.patientMechanics.Find(entry => entry.id == "respirationRate").value),
                        meanAirwayPressure = double.Parse(scalar.patientMechanics.Find(entry => entry.id == "meanAirwayPressure").value),              
                        airwayPressure = double.Parse(waveform.patientMechanics.Find(entry => entry.id == "airwayPressure").value),
                        lungVolume = double.Parse(waveform.patientMechanics.Find(entry => entry.id == "totalLungVolume").value),
                        inspiratoryFlow= double.Parse(waveform.patientMechanics.Find(entry => entry.id == "inspiratoryFlow").value),
                    },
                };
            // The header is turned off here too, so this overload's rows line up with those from
            // the array overload under one header.
            var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false

            };


            // Open the file in append mode
            using (var fileStream = File.Open(extractionPoint, FileMode.Append))
            using (var writer = new StreamWriter(fileStream))
            using (var csv = new CsvWriter(writer, csvConfiguration))
            {
                // Write the records to the file
                csv.WriteRecords(records);
            }
        }
    }
}
