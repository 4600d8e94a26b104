/*
 * Loads a sounding from a USF text file and derives per-channel averages and spreads. ParseUsfFile
 * reads header fields into the properties and each sweep into UnstackedVolt, converting it at once
 * into a RhoA sweep in UnstackedRhoA through VoltToRho, which needs LoopSize from the header.
 * StackTheData then averages every channel's sweeps point by point into StackedVolt and
 * StackedRhoA, and CalculateStandardDeviation measures each sweep's scatter around those averages
 * into VoltStd and RhoAStd. LoadData and ShiftTime run these steps in that order, because each
 * step reads the dictionaries filled by the one before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HelperLib;

namespace FilesLib
{
    /// <summary>
    /// One sweep or one stacked average: scalar settings plus time/value points. As a struct it is
    /// copied on assignment, but Data is a list reference, so copies share the same points.
    /// </summary>
    public struct MeasurementSample
    {
        public double Current { get; set; }
        public double Frequency { get; set; }
        public double TimeDelay { get; set; }
        public double RampTime { get; set; }
        public double RampTimeOn { get; set; }
        public double TxTurnOnTime { get; set; }
        public DateTime RecordingTime { get; set; }
        /// <summary>
        /// Only stored from the POINTS attribute; Data is filled from the rows actually read,
        /// whatever this count says.
        /// </summary>
        public int DataPointsInUse { get; set; }
        public List<Point> Data { get; set; }

        /// <summary>
        /// True when SWEEP_IS_NOISE is 1; it decides which data rows the parser keeps for the
        /// sweep.
        /// </summary>
        public bool IsNoise { get; set; }
        public double CoilSize { get; set; }


    }

    public class TemMeasurement
    {
        /// <summary>
        /// Taken from the first value of /LOOP_SIZE; VoltToRho squares it for the loop area, so it
        /// must be set before any sweep is converted.
        /// </summary>
        public float LoopSize { get; set; }
        public string Importer { get; set; }
        public string Version { get; set; }
        public string EPSG { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Elevation { get; set; }
        public string Profile { get; set; }
        public string SoundingNumber { get; set; }
        private string FileName { get; set; } = "";

        /// <summary>
        /// Every sweep read for each channel, in file order; UnstackedRhoA holds the converted
        /// sweeps in the same order, which CalculateStandardDeviation relies on when it pairs them.
        /// </summary>
        public Dictionary<Channel, List<MeasurementSample>> UnstackedVolt { get; set; } = new Dictionary<Channel, List<MeasurementSample>>();
        /// <summary>
        /// One averaged sample per channel, rebuilt by StackTheData.
        /// </summary>
        public Dictionary<Channel, MeasurementSample> StackedVolt { get; set; } = new Dictionary<Channel, MeasurementSample>();
        public Dictionary<Channel, List<MeasurementSample>> UnstackedRhoA { get; set; } = new Dictionary<Channel, List<MeasurementSample>>();
        public Dictionary<Channel, MeasurementSample> StackedRhoA { get; set; } = new Dictionary<Channel, MeasurementSample>();

        /// <summary>
        /// Per-point standard deviation for each channel, with X copied from the stacked data.
        /// </summary>
        public Dictionary<Channel, List<Point>> VoltStd { get; set; } = new Dictionary<Channel, List<Point>>();
        public Dictionary<Channel, List<Point>> RhoAStd { get; set; } = new Dictionary<Channel, List<Point>>();


        /// <summary>
        /// Sweeps are appended to the dictionaries, so loading a second file into the same instance
        /// adds its sweeps to the earlier ones before averaging.
        /// </summary>
        public void LoadData(string fileName)
        {
            ParseUsfFile(fileName);
            StackTheData();
            CalculateStandardDeviation();

        }

        /// <summary>
        /// Adds timeShift in place to the time of each point of the channel's voltage sweeps, then
        /// rebuilds that channel's RhoA sweeps and restacks every channel. Shifts accumulate: two
        /// calls with 1e-6 move the times by 2e-6. A channel with no sweeps throws
        /// KeyNotFoundException, and a shift that leaves times at or below zero makes VoltToRho
        /// return NaN or infinity.
        /// </summary>
        public void ShiftTime(double timeShift, Channel chl)
        {
            List<MeasurementSample> sweepsVolt = UnstackedVolt[chl];
            List<MeasurementSample> sweepsRhoA = new List<MeasurementSample>();
            // sample is a struct copy, but it shares its Data list with UnstackedVolt, so changing
            // t.X updates the stored sweeps.
            foreach (MeasurementSample sample in sweepsVolt)
            {
                foreach (Point t in sample.Data)
                {
                    t.X += timeShift;
                }

                sweepsRhoA.Add(CalculateRhoAMeasurementSample(sample));
            }

            UnstackedRhoA[chl] = sweepsRhoA;

            StackTheData();
            CalculateStandardDeviation();
        }



        /// <summary>
        /// Fills the header properties, then builds one volt sample and one RhoA sample per sweep
        /// block and appends both under the block's channel. A malformed number throws
        /// FormatException and stops the load part way, leaving the sweeps already added in the
        /// dictionaries.
        /// </summary>
        void ParseUsfFile(string fileName)
        {

            FileName = fileName;

            string fileText = System.IO.File.ReadAllText(fileName);

            // Needs CRLF line breaks and this exact units line followed by a blank line; without
            // it fileTextSplit has one element and reading the sweeps below throws
            // IndexOutOfRangeException.
            string[] fileTextSplit = fileText.Split("/VOLTAGE_UNITS: V/AM2\r\n\r\n");

            string[] headerGeneralInformation = fileTextSplit[0].Split("\r\n");

            foreach (string line in headerGeneralInformation)
            {
                // Only the text between the first and second colon becomes the value, so anything
                // after a further colon is dropped; keys matching none of the checks below are
                // ignored.
                string[] lineSplit = line.Split(':');

                if (lineSplit[0] == "/LOOP_SIZE")
                {
                    // Keeps only the first comma-separated number, e.g. "/LOOP_SIZE: 40, 40" gives
                    // LoopSize 40.
                    string lpSize = lineSplit[1].Trim().Split(',')[0];

                    LoopSize = float.Parse(lpSize, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (lineSplit[0] == "//EPSG")
                {
                    EPSG = lineSplit[1].Trim();
                }

                if (lineSplit[0] == "//USF_WRITER_PROGRAM")
                {
                    Importer = lineSplit[1].Trim();
                }

                if (lineSplit[0] == "//USF_WRITER_PROGRAM_VERSION")
                {
                    Version = lineSplit[1].Trim();
                }

                if (lineSplit[0] == "/PROFILE")
                {
                    Profile = lineSplit[1].Trim();
                }

                if (lineSplit[0] == "/SOUNDING_NUMBER")
                {
                    SoundingNumber = lineSplit[1].Trim();
                }

                if (lineSplit[0] == "/LOCATION")
                {
                    // Expects latitude, longitude and elevation in that order; fewer than three
                    // values throws IndexOutOfRangeException.
                    string[] location = lineSplit[1].Split(',');
                    Latitude = double.Parse(location[0].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                    Longitude = double.Parse(location[1].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                    Elevation = double.Parse(location[2].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            // Sweep blocks are separated by END plus three line breaks; the last block has no such
            // separator, so the loop below trims it and strips its trailing END.
            string[] sweepMeasurements = fileTextSplit[1].Split("END\r\n\r\n\r\n");

            for (int i = 0; i < sweepMeasurements.Length; i++)
            {
                string line = sweepMeasurements[i].Trim();

                sweepMeasurements[i] = line.EndsWith("END") ? line.Remove(line.Length - 3).Trim() : line;
            }

            foreach (string line in sweepMeasurements)
            {
                // Splitting on a line break followed by '/' gives one "KEY: value" segment per
                // attribute line; the separator removes the '/' from every segment but the first.
                string[] measurement = line.Split("\r\n/");

                MeasurementSample volt = new MeasurementSample();

                // Sweeps without a CHANNEL attribute are filed under Channel1.
                Channel chl = Channel.Channel1;

                foreach (string att in measurement)
                {

                    // Keys need ": " with a space after the colon; unknown keys and segments that
                    // are not attributes fall to the default branch and are skipped.
                    string[] lineSplit = att.Split(": ");

                    switch (lineSplit[0])
                    {

                        case "CURRENT":
                            volt.Current = double.Parse(lineSplit[1], System.Globalization.CultureInfo.InvariantCulture);
                            break;

                        case "FREQUENCY":
                            volt.Frequency = double.Parse(lineSplit[1], System.Globalization.CultureInfo.InvariantCulture);
                            break;

                        case "COIL_SIZE":
                            volt.CoilSize = double.Parse(lineSplit[1], System.Globalization.CultureInfo.InvariantCulture);
                            break;

                        case "TIME_DELAY":
                            volt.TimeDelay = double.Parse(lineSplit[1], System.Globalization.CultureInfo.InvariantCulture);
                            break;

                        case "RAMP_TIME":
                            volt.RampTime = double.Parse(lineSplit[1], System.Globalization.CultureInfo.InvariantCulture);
                            break;

                        case "RAMP_TIME_ON":
                            volt.RampTimeOn = double.Parse(lineSplit[1], System.Globalization.CultureInfo.InvariantCulture);
                            break;

                        case "TX_TURNONTIME":
                            volt.TxTurnOnTime = double.Parse(lineSplit[1], System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "POINTS":
                            volt.DataPointsInUse = int.Parse(lineSplit[1], System.Globalization.CultureInfo.InvariantCulture);
                            break;

                        case "DATE":
                            // DATE must be exactly eight digits in year, month, day order; any
                            // other form throws FormatException.
                            volt.RecordingTime = DateTime.ParseExact(lineSplit[1], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "SWEEP_IS_NOISE":
                            // Only the value 1 marks a noise sweep; any other integer leaves
                            // IsNoise false.
                            volt.IsNoise = int.Parse(lineSplit[1], System.Globalization.CultureInfo.InvariantCulture) == 1;
                            break;
                        case "CHANNEL":
                            // Numbers 1 to 16 map to their channel; anything else, including
                            // padded text such as "01", goes to ChannelX.
                            chl = lineSplit[1] switch
                            {
                                "1" => Channel.Channel1,
                                "2" => Channel.Channel2,
                                "3" => Channel.Channel3,
                                "4" => Channel.Channel4,
                                "5" => Channel.Channel5,
                                "6" => Channel.Channel6,
                                "7" => Channel.Channel7,
                                "8" => Channel.Channel8,
                                "9" => Channel.Channel9,
                                "10" => Channel.Channel10,
                                "11" => Channel.Channel11,
                                "12" => Channel.Channel12,
                                "13" => Channel.Channel13,
                                "14" => Channel.Channel14,
                                "15" => Channel.Channel15,
                                "16" => Channel.Channel16,
                                _ => Channel.ChannelX
                            };
                            break;
                        default:
                            continue;

                    }


                }

                // The data rows follow the first "/END" and its blank line; the section is trimmed
                // of whitespace and '/' and split into rows.
                string[] measurementSamples = line.Split("/END\r\n\r\n")[1].Trim().Trim('/').Split("\r\n");

                var dataPoints = new List<Point>();

                // Starting at 1 and stopping before the last index skips the section's first and
                // last rows.
                for (int i = 1; i < measurementSamples.Length - 1; i++)
                {
                    // The last character of each row is a flag: a row ending in '0' is kept only
                    // in noise sweeps, any other ending only in normal sweeps.
                    bool isNoise = measurementSamples[i].EndsWith('0');

                    // Spaces are removed before splitting, so a row "1e-5, 2e-7 1" becomes the
                    // fields "1e-5" and "2e-71"; rows without exactly two fields are dropped.
                    string[] sample = measurementSamples[i].Replace(" ", string.Empty).Split(',');

                    bool isValid =
                        (volt.IsNoise && isNoise) ||
                        (!volt.IsNoise && !isNoise);


                    if (sample.Length == 2 && isValid)
                    {
                        double t = double.Parse(sample[0], System.Globalization.CultureInfo.InvariantCulture);
                        // Dropping the last character removes the flag: "2e-71" gives u = 2e-7.
                        double u = double.Parse(sample[1].Remove(sample[1].Length - 1), System.Globalization.CultureInfo.InvariantCulture);

                        // Values below double.Epsilon, including zero and negatives, are raised to
                        // it so the fractional power in VoltToRho gets a positive base instead of
                        // returning NaN.
                        Point dataPoint = new Point
                        {
                            X = t,
                            Y = u < double.Epsilon ? double.Epsilon : u
                        };


                        dataPoints.Add(dataPoint);
                    }
                }

                volt.Data = dataPoints;

                // The conversion uses the LoopSize parsed from the header above.
                MeasurementSample rhoA = CalculateRhoAMeasurementSample(volt);

                rhoA.IsNoise = volt.IsNoise;
                rhoA.CoilSize = volt.CoilSize;
                rhoA.Frequency = volt.Frequency;

                // The first sweep of a channel creates its list; later sweeps append in file
                // order.
                if (UnstackedVolt.ContainsKey(chl))
                {
                    UnstackedVolt[chl].Add(volt);
                }
                else
                {
                    UnstackedVolt.Add(chl, new List<MeasurementSample>());
                    UnstackedVolt[chl].Add(volt);
                }

                if (UnstackedRhoA.ContainsKey(chl))
                {
                    UnstackedRhoA[chl].Add(rhoA);
                }
                else
                {
                    UnstackedRhoA.Add(chl, new List<MeasurementSample>());
                    UnstackedRhoA[chl].Add(rhoA);
                }

            }
        }

        /// <summary>
        /// Copies the scalar settings except RecordingTime and DataPointsInUse, which stay at their
        /// defaults, and converts every point with VoltToRho into a new list, leaving voltData's
        /// points unchanged.
        /// </summary>
        MeasurementSample CalculateRhoAMeasurementSample(MeasurementSample voltData)
        {

            MeasurementSample rhoA = new MeasurementSample()
            {
                Current = voltData.Current,
                Frequency = voltData.Frequency,
                RampTime = voltData.RampTime,
                RampTimeOn = voltData.RampTimeOn,
                TimeDelay = voltData.TimeDelay,
                TxTurnOnTime = voltData.TxTurnOnTime,
                IsNoise = voltData.IsNoise,
                CoilSize = voltData.CoilSize,
            };

            List<Point> dataRho = new List<Point>(voltData.Data.Count);

            foreach (Point dataPoint in voltData.Data)
            {
                dataRho.Add(VoltToRho(dataPoint));
            }

            rhoA.Data = dataRho;

            return rhoA;
        }

        /// <summary>
        /// Averages each channel's sweeps: every scalar and every point gets value divided by the
        /// sweep count added once per sweep, so currents 2 and 4 give 1 + 2 = 3. Every channel is
        /// rebuilt, not only a shifted one.
        /// </summary>
        void StackTheData()
        {
            foreach (Channel chl in UnstackedVolt.Keys)
            {
                List<MeasurementSample> volts = UnstackedVolt[chl];

                MeasurementSample stackedVolts = new MeasurementSample();
                MeasurementSample stackedRhoA = new MeasurementSample();

                int stackedCounter = volts.Count;
                // The point count comes from the first sweep; a later sweep with fewer points
                // makes the indexing below throw, and extra points in longer sweeps are ignored.
                int dataCounter = volts[0].Data.Count;

                // IsNoise and CoilSize are taken from the first sweep rather than averaged.
                stackedVolts.IsNoise = volts.First().IsNoise;
                stackedVolts.CoilSize = volts.First().CoilSize;
                stackedVolts.Current = 0;
                stackedVolts.Frequency = 0.0;
                stackedVolts.TimeDelay = 0;
                stackedVolts.RampTime = 0;
                stackedVolts.RampTimeOn = 0;
                stackedVolts.TxTurnOnTime = 0;
                stackedVolts.Data = new List<Point>();

                stackedRhoA.Current = 0;
                stackedRhoA.IsNoise = volts.First().IsNoise;
                stackedRhoA.CoilSize = volts.First().CoilSize;
                stackedRhoA.Frequency = 0.0;
                stackedRhoA.TimeDelay = 0;
                stackedRhoA.RampTime = 0;
                stackedRhoA.RampTimeOn = 0;
                stackedRhoA.TxTurnOnTime = 0;
                stackedRhoA.Data = new List<Point>();

                for (int i = 0; i < dataCounter; i++)
                {
                    Point dataPoint = new Point
                    {
                        X = 0,
                        Y = 0,
                    };
                    stackedRhoA.Data.Add(dataPoint);
                    stackedVolts.Data.Add(dataPoint);
                }

                foreach (MeasurementSample volt in volts)
                {
                    stackedVolts.Current += volt.Current / stackedCounter;
                    stackedVolts.Frequency += volt.Frequency / stackedCounter;
                    stackedVolts.TimeDelay += volt.TimeDelay / stackedCounter;
                    stackedVolts.RampTime += volt.RampTime / stackedCounter;
                    stackedVolts.RampTimeOn += volt.RampTimeOn / stackedCounter;
                    stackedVolts.TxTurnOnTime += volt.TxTurnOnTime / stackedCounter;

                    stackedRhoA.Current += volt.Current / stackedCounter;
                    stackedRhoA.Frequency += volt.Frequency / stackedCounter;
                    stackedRhoA.TimeDelay += volt.TimeDelay / stackedCounter;
                    stackedRhoA.RampTime += volt.RampTime / stackedCounter;
                    stackedRhoA.RampTimeOn += volt.RampTimeOn / stackedCounter;
                    stackedRhoA.TxTurnOnTime += volt.TxTurnOnTime / stackedCounter;

                    for (int i = 0; i < dataCounter; i++)
                    {
                        stackedVolts.Data[i] += volt.Data[i] / stackedCounter;
                        // The RhoA average is the mean of each sweep's converted points, which
                        // differs from converting the averaged voltage because VoltToRho is not
                        // linear in its input.
                        stackedRhoA.Data[i] += VoltToRho(volt.Data[i]) / stackedCounter;
                    }
                }

                // Replacing an existing entry lets ShiftTime restack; Add alone would throw on a
                // key already present.
                if (StackedVolt.ContainsKey(chl))
                {
                    StackedVolt[chl] = stackedVolts;
                    StackedRhoA[chl] = stackedRhoA;
                }
                else
                {
                    StackedVolt.Add(chl, stackedVolts);
                    StackedRhoA.Add(chl, stackedRhoA);
                }
            }
        }

        /// <summary>
        /// Per point, squared differences from the stacked mean are summed over the sweeps, divided
        /// by n - 1 and square-rooted; values 1 and 3 around mean 2 give sqrt((1 + 1) / 1), about
        /// 1.41. With one sweep the divisor is clamped to 1 to avoid dividing by zero.
        /// </summary>
        void CalculateStandardDeviation()
        {
            foreach (Channel chl in UnstackedVolt.Keys)
            {
                List<Point> AveragedVolt = StackedVolt[chl].Data;
                List<MeasurementSample> SweepsVolt = UnstackedVolt[chl];

                double[] DiffVolt = new double[AveragedVolt.Count];

                List<Point> AveragedRhoA = StackedRhoA[chl].Data;
                List<MeasurementSample> SweepsRhoA = UnstackedRhoA[chl];

                double[] DiffRhoA = new double[AveragedVolt.Count];

                int avgCount = SweepsVolt.Count;

                for(int i = 0; i < AveragedVolt.Count; i++)
                {
                    DiffVolt[i] = 0;
                    DiffRhoA[i] = 0;
                }

                // Zip pairs volt and RhoA sweeps by position and stops at the shorter list, so
                // both lists must keep the same order and count.
                foreach ((MeasurementSample sampleVolt, MeasurementSample sampleRhoA) in SweepsVolt.Zip(SweepsRhoA))
                {
                    List<Point> DataVolt = sampleVolt.Data;
                    List<Point> DataRhoA = sampleRhoA.Data;

                    for (int i = 0; i < AveragedVolt.Count; i++)
                    {
                        DiffVolt[i] = DiffVolt[i] + (AveragedVolt[i].Y - DataVolt[i].Y)*(AveragedVolt[i].Y - DataVolt[i].Y)/Math.Max(avgCount - 1, 1);
                        DiffRhoA[i] = DiffRhoA[i] + (AveragedRhoA[i].Y - DataRhoA[i].Y) * (AveragedRhoA[i].Y - DataRhoA[i].Y) / Math.Max(avgCount - 1, 1);
                    }
                    
                }
                // The lists are replaced on every call, so repeated runs never append to old
                // results.
                if (RhoAStd.ContainsKey(chl))
                {
                    RhoAStd[chl] = new List<Point>();
                    VoltStd[chl] = new List<Point>();
                }
                else
                {
                    RhoAStd.Add(chl, new List<Point>());
                    VoltStd.Add(chl, new List<Point>());
                }

                for (int i = 0; i < AveragedVolt.Count; i++)
                {
                    RhoAStd[chl].Add(new Point() {X = AveragedRhoA[i].X, Y = Math.Sqrt(DiffRhoA[i])});
                    VoltStd[chl].Add(new Point() { X = AveragedVolt[i].X, Y = Math.Sqrt(DiffVolt[i]) });
                }
            }
        }

        /// <summary>
        /// Computes (1/π)·(area / (20·V))^(2/3)·(u0 / t)^(5/3) with area = LoopSize squared,
        /// keeping the time as X. For LoopSize 40, V = 1e-6 and t = 1e-3: 1600 / 2e-5 = 8e7, whose
        /// 2/3 power is about 185664; (1.2566e-6 / 1e-3)^(5/3) is about 1.46e-5; their product
        /// divided by π is about 0.86. Times at or below zero give NaN or infinity.
        /// </summary>
        public Point VoltToRho(Point voltPoint)
        {
            double time = voltPoint.X; // sec
            double dataPointInVolt = voltPoint.Y;

            double pi = Math.PI;

            double u0 = pi * 4 * Math.Pow(10, -7); // normal ist pi * 4 * 10^-7
            double factor = 1;
            double area = LoopSize * LoopSize;

            Point rhoPoint = new Point
            {
                X = time,
                Y = 1 / pi * Math.Pow(factor * area / (20 * dataPointInVolt), 2.0 / 3.0) * Math.Pow(u0 / time, 5.0 / 3.0)
            };


            return rhoPoint;
        }
    }
}
