/*
 * Writes per-channel calibration settings to Calibration.json as one JSON object. Each of the four
 * channel slots starts with neutral values: no time shift, a factor of 1, an empty curve and type
 * "None", so an untouched slot still serializes in full.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace FilesLib
{
    public class CalibrationParameters
    {
        public double TimeShift { get; set; } = 0;
        public double Factor { get; set; } = 1;
        public List<double> WaveformCurve { get; set; } = new List<double>();
        public string WaveformType { get; set; } = "None";
    }


    public class ChannelCalibrations
    {

        public CalibrationParameters ChannelA1 { get; set; } = new CalibrationParameters();
        public CalibrationParameters ChannelA2 { get; set; } = new CalibrationParameters();
        public CalibrationParameters ChannelB1 { get; set; } = new CalibrationParameters();
        public CalibrationParameters ChannelB2 { get; set; } = new CalibrationParameters();
    }

    public class StoreCalibration
    {
        public ChannelCalibrations Calibration { get; set; } = new ChannelCalibrations();

        public void Store()
        {
            string jsonString = JsonSerializer.Serialize(Calibration);
            // Overwrites any existing file, and the location follows the process working directory
            // rather than the executable's folder.
            File.WriteAllText(Path.Combine(Directory.GetCurrentDirectory(), "Calibration.json"), jsonString);
        }
    }
}
