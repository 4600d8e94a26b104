/*
 * Loads file locations from a JSON file: the USF data path and the on- and off-ramp paths for the
 * LM and HM waveforms.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FilesLib
{
    public class RampPaths
    {
        public string OnRamp { get; set; }
        public string OffRamp { get; set; }
    }

    public class WaveformPath
    {
        public RampPaths LM { get; set; }
        public RampPaths HM { get; set; }
    }


    public class Paths
    {
        public WaveformPath WaveformPaths { get; set; }
        public string UsfPath { get; set; }
    }


    public class FileInfo
    {
        public Paths Paths { get; set; }
        string FileName { get; set; }


        public void DeserializeFileInfoJson(string fileName)
        {
            FileName = fileName;

            var text = System.IO.File.ReadAllText(FileName);

            // Replaces Paths with a new object; property names are matched to JSON keys
            // case-sensitively by default, and missing keys leave properties null.
            Paths = JsonSerializer.Deserialize<Paths>(text);
        }
    }



}
