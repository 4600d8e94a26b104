/*
 * Loads a JSON config that names four waveform text files and a measurement file, then builds one
 * OxyPlot model. That model holds hidden line series, marker scatter series and error series, each
 * tagged with a plot type and a data mode. The PlotType setter picks which tagged series are
 * visible through HidePlots. For channel plot types it also reapplies the per-channel time shift
 * and factor: UpdateTimeAndFactor swaps in rebuilt series. Clicks on a line series place
 * index-tagged markers that drive the waveform commands and the waveform-model fit. The forward
 * calculation and the calibration store read the fitted model series back by their Tag.
 * OpenFileCommand must run first, because the other commands use PlotModel and the loaded
 * measurement without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MainUI.Models;
using MainUI.Models.Utils;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using FilesLib;
using MainUI.Views.Dialogs;
using ForwardCalculationLib;
using HelperLib;
using System.Threading.Tasks;
using Channel = FilesLib.Channel;

namespace MainUI.ViewModels
{
    public class CalibratorViewModel : ViewModelBase
    {
    #region Private Fields

        /// <summary>
        /// Size given to every marker scatter series and to each ScatterPoint created by a click or
        /// by MakeRamp.
        /// </summary>
        private const double MarkerSize = 6.0;
        /// <summary>
        /// Cap on markers in ramp selection. In the other selection modes the cap is MaxRampMarkers
        /// / 5, which integer division makes 2.
        /// </summary>
        private const int MaxRampMarkers = 10;

        /// <summary>
        /// HidePlots shows a series only if its tag's DataMode equals this value.
        /// </summary>
        private DataMode _dataMode = DataMode.Stacked;
        /// <summary>
        /// Start value only; CreatePlotModelAsync ends by selecting HmOffRampWaveForm.
        /// </summary>
        private PlotTypes _plotType = PlotTypes.LmOffRampWaveForm;

        /// <summary>
        /// Time shift per channel in microseconds; each use multiplies it by 1e-6 to get seconds.
        /// Only the four channel keys exist and no code adds more, so TimeShiftValue reads 0 and
        /// ignores writes for any other plot type.
        /// </summary>
        private Dictionary<PlotTypes, double> _timeShiftValue = new Dictionary<PlotTypes, double>()
        {
            {PlotTypes.Channel1, 0},
            {PlotTypes.Channel2, 0},
            {PlotTypes.Channel3, 0},
            {PlotTypes.Channel4, 0}
        };

        /// <summary>
        /// Last shift already applied to the series. Scatter series and the fallback branch of
        /// UpdateTimeAndFactorOfSeries move points by the difference from this value, not by the
        /// full shift.
        /// </summary>
        private Dictionary<PlotTypes, double> _previousTimeShiftValue = new Dictionary<PlotTypes, double>()
        {
            {PlotTypes.Channel1, 0},
            {PlotTypes.Channel2, 0},
            {PlotTypes.Channel3, 0},
            {PlotTypes.Channel4, 0}
        };

        /// <summary>
        /// Amplitude factor per channel, neutral value 1, applied to the Y of voltage data before
        /// VoltToRho.
        /// </summary>
        private Dictionary<PlotTypes, double> _factorValue = new Dictionary<PlotTypes, double>()
        {
            {PlotTypes.Channel1, 1},
            {PlotTypes.Channel2, 1},
            {PlotTypes.Channel3, 1},
            {PlotTypes.Channel4, 1}
        };

        /// <summary>
        /// Last factor already applied. Relative rescaling multiplies by new/previous, e.g. going
        /// from 2 to 3 multiplies marker Y by 1.5.
        /// </summary>
        private Dictionary<PlotTypes, double> _previousFactorValue = new Dictionary<PlotTypes, double>()
        {
            {PlotTypes.Channel1, 1},
            {PlotTypes.Channel2, 1},
            {PlotTypes.Channel3, 1},
            {PlotTypes.Channel4, 1}
        };

        /// <summary>
        /// Per waveform plot type: Item1 is the waveform whose integrated data feeds the line
        /// series. Item2 collects the RemovePoints and RemoveOffset steps recorded by the editing
        /// commands.
        /// </summary>
        private Dictionary<PlotTypes, Tuple<Waveform, DataProcessingSteps>> _waveFormData;
        /// <summary>
        /// Set by OpenFileCommand. It is the source of all channel series and of the
        /// voltage-to-apparent-resistivity conversion.
        /// </summary>
        private TemMeasurement _temMeasurement;
        private DateTime _recordingTime;
        private string _importer;
        private string _version;
        /// <summary>
        /// FirstGate and LastGate are filled by HidePlots from the first and last X of the visible
        /// channel's stacked apparent resistivity.
        /// </summary>
        private double _firstGate;
        private double _lastGate;
        private int _dataPointsInUse;
        private double _latitude;
        private double _longitude;
        private double _elevation;
        /// <summary>
        /// When true, the PlotType setter skips restoring shift and factor, and HidePlots uses the
        /// global AxisScale instead of each series tag's scale.
        /// </summary>
        private bool _plotterMode;
        private PlotModel _plotModel;
        /// <summary>
        /// Filled only with plot types whose integer value is below 16, the ones HidePlots casts to
        /// Channel.
        /// </summary>
        private IList<PlotTypes> _availableChannels;
        private AxisScale _axisScale;
        private SelectionMode _selectionMode;
        private bool _dataLoaded;
        private bool _calculateLmWaveFormEnabled;
        private bool _calculateHmWaveFormEnabled;
        private ForwardCalculation _forward;
        /// <summary>
        /// Seeded with fixed layers by InitCalibratorMode and passed unchanged to the forward
        /// calculation.
        /// </summary>
        private ResistivityModel _resistivityModel;
    #endregion

    #region Public Properties

        /// <summary>
        /// Notifying properties: each setter stores the value and raises PropertyChanged with the
        /// name as a string, so renaming a property means renaming its string too.
        /// </summary>
        public DateTime RecordingTime { get { return _recordingTime; } set { _recordingTime = value; OnPropertyChanged("RecordingTime"); } }
        public string Importer { get { return _importer; } set { _importer = value; OnPropertyChanged("Importer"); } }
        public string Version { get { return _version; } set { _version = value; OnPropertyChanged("Version"); } }
        public double FirstGate { get { return _firstGate; } set { _firstGate = value; OnPropertyChanged("FirstGate"); } }
        public double LastGate { get { return _lastGate; } set { _lastGate = value; OnPropertyChanged("LastGate"); } }
        public int DataPointsInUse { get { return _dataPointsInUse; } set { _dataPointsInUse = value; OnPropertyChanged("DataPointsInUse"); } }
        public double Latitude { get { return _latitude; } set { _latitude = value; OnPropertyChanged("Latitude"); } }
        public double Longitude { get { return _longitude; } set { _longitude = value; OnPropertyChanged("Longitude"); } }
        public double Elevation { get { return _elevation; } set { _elevation = value; OnPropertyChanged("Elevation"); } }

        public bool PlotterMode { get { return _plotterMode; } set { _plotterMode = value; OnPropertyChanged("PlotterMode"); } }
        /// <summary>
        /// Replaced as a whole on each load. Commands further down read PlotModel.Series without a
        /// null check.
        /// </summary>
        public PlotModel PlotModel { get { return _plotModel; } set { _plotModel = value; OnPropertyChanged("PlotModel"); } }
        public IList<PlotTypes> AvailableChannels { get { return _availableChannels; } set { _availableChannels = value; OnPropertyChanged("AvailableChannels"); } }
        /// <summary>
        /// Reassigning PlotType to its own value reruns that setter, so visibility and axes are
        /// rebuilt under the new scale.
        /// </summary>
        public AxisScale AxisScale { get { return _axisScale; } set { _axisScale = value; PlotType = _plotType; OnPropertyChanged("AxisScale"); } }
        /// <summary>
        /// Same rerun as AxisScale. From the constructor PlotModel is still null, so the PlotType
        /// setter only raises PropertyChanged there.
        /// </summary>
        public DataMode DataMode { get { return _dataMode; } set { _dataMode = value; PlotType = _plotType; OnPropertyChanged("DataMode"); } }

        public PlotTypes PlotType
        {
            get
            {
                return _plotType;
            }
            set
            {
                // The field is stored first, because the shift/factor properties and HidePlots
                // below all key on _plotType.
                _plotType = value;

                // Before a file is loaded there are no series, and only the notification runs.
                if (PlotModel?.Series != null)
                {
                    // For a channel in calibrator mode, assigning the stored values through the
                    // properties runs UpdateTimeAndFactor. Line and error series are recomputed
                    // from raw voltage. Scatter markers see a zero delta and ratio 1, since
                    // previous equals stored for the selected key.
                    if(!PlotterMode && _timeShiftValue.ContainsKey(_plotType))
                    {
                        TimeShiftValue = _timeShiftValue[_plotType];
                        FactorValue = _factorValue[_plotType];
                    }
                    else
                    {
                        // Waveform and model plot types, or plotter mode, only toggle visibility
                        // and axes.
                        HidePlots(_plotType);
                    }
                }

                OnPropertyChanged("PlotType");
            }
        }

        public SelectionMode SelectionMode { get { return _selectionMode; } set { _selectionMode = value; OnPropertyChanged("SelectionMode"); } }
        public bool DataLoaded { get { return _dataLoaded; } set { _dataLoaded = value; OnPropertyChanged("DataLoaded"); } }

        public double TimeShiftValue
        {
            // Reads the current plot type's shift; 0 for any plot type without a key.
            get
            {
                if(_timeShiftValue.ContainsKey(_plotType))
                {
                    return _timeShiftValue[_plotType];
                }
                return 0;
            }

            set
            {
                // Order matters: the new value is stored, the series are rebuilt using both new
                // and previous values, and only then is previous updated. Updating previous first
                // would make the relative delta zero.
                if(_timeShiftValue.ContainsKey(_plotType))
                {
                    _timeShiftValue[_plotType] = value;
                    UpdateTimeAndFactor(_plotType);
                    _previousTimeShiftValue[_plotType] = value;
                    OnPropertyChanged("TimeShiftValue");
                }
            }
        }

        public double FactorValue
        {
            // Reads the current plot type's factor; 1 for any plot type without a key.
            get
            {
                if (_factorValue.ContainsKey(_plotType))
                {
                    return _factorValue[_plotType];
                }
                return 1;
            }

            set
            {
                // Same order as TimeShiftValue: store, rebuild with the new/previous ratio, then
                // record as previous.
                if(_factorValue.ContainsKey(_plotType))
                {
                    _factorValue[_plotType] = value;
                    UpdateTimeAndFactor(_plotType);
                    _previousFactorValue[_plotType] = value;
                    OnPropertyChanged("FactorValue");
                }
            }
        }

        public bool CalculateLmWaveFormEnabled { get { return _calculateLmWaveFormEnabled; } set { _calculateLmWaveFormEnabled = value; OnPropertyChanged("CalculateLmWaveFormEnabled"); } }
        public bool CalculateHmWaveFormEnabled { get { return _calculateHmWaveFormEnabled; } set { _calculateHmWaveFormEnabled = value; OnPropertyChanged("CalculateHmWaveFormEnabled"); } }

        public ForwardCalculation Forward { get { return _forward; } set { _forward = value; OnPropertyChanged("Forward"); } }

        public ResistivityModel ResistivityModel { get { return _resistivityModel; } set { _resistivityModel = value; OnPropertyChanged("ResistivityModel"); } }

    #endregion

    #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibratorViewModel"/> class.
        /// </summary>
        public CalibratorViewModel()
        {
            // The waveform dictionary and resistivity model are created before DataMode is set.
            // The DataMode setter runs the PlotType setter, which is harmless while PlotModel is
            // null.
            InitCalibratorMode();
            DataMode = DataMode.Stacked;
            PlotterMode = false;

            Name = "WalkTEM Calibrator";
        }

        /// <summary>
        /// Resets the waveform dictionary and builds the resistivity model from seven fixed points
        /// passed to AddLayer in order, the last with Y = 0.
        /// </summary>
        void InitCalibratorMode()
        {
            _waveFormData = new  Dictionary<PlotTypes, Tuple<Waveform, DataProcessingSteps>>();
            _resistivityModel = new ResistivityModel();
            _resistivityModel.AddLayer(new Point{X = 33.5, Y = 2.1});
            _resistivityModel.AddLayer(new Point{X = 46.8, Y = 11.0});
            _resistivityModel.AddLayer(new Point{X = 155.2, Y = 19.6});
            _resistivityModel.AddLayer(new Point{X = 9.8, Y = 23.0});
            _resistivityModel.AddLayer(new Point{X = 2.4, Y = 61.1});
            _resistivityModel.AddLayer(new Point{X = 270.6, Y = 148.3});
            _resistivityModel.AddLayer(new Point{X = 3.0, Y = 0});
        }
        
        /// <summary>
        /// Every series added in this file carries a Tag. This cast and the one in GetSelectionMode
        /// depend on that, and would throw for a series without one.
        /// </summary>
        private PlotTypes GetTemPlotType(Series series)
        {
            return ((Tag)series.Tag).PlotType;
        }

        private SelectionMode GetSelectionMode(Series series)
        {
            return ((Tag)series.Tag).SelectionMode;
        }

        /// <summary>
        /// Rebuilds every series tagged with plotType except the forward response, whose
        /// ChannelsForwardResponse equals plotType. The forward response keeps its computed points.
        /// </summary>
        private void UpdateTimeAndFactor(PlotTypes plotType)
        {
            // Two passes are used because removing or adding series while enumerating
            // PlotModel.Series would invalidate the enumerator.
            var toBeRemovedSeries = new List<Series>();
            var toBeAddedSeries = new List<Series>();
            foreach (var series in PlotModel.Series)
            {
                var currentPlotType = GetTemPlotType(series);
                var forwardType = ((Tag)(series.Tag)).ChannelsForwardResponse;
                if (currentPlotType == plotType && forwardType != plotType)
                {
                    toBeRemovedSeries.Add(series);
                    toBeAddedSeries.Add(UpdateTimeAndFactorOfSeries(series));
                }
            }

            // Zip pairs old and new series by position. Replacements are appended at the end, so
            // the order of the series list changes after each update.
            foreach (var (removeSeries, addSeries) in toBeRemovedSeries.Zip(toBeAddedSeries))
            {
                PlotModel.Series.Remove(removeSeries);
                PlotModel.Series.Add(addSeries);
            }

            // Replacements are new objects with default visibility, so visibility, selection mode
            // and axes are reapplied.
            HidePlots(plotType);
        }

        /// <summary>
        /// Builds a replacement for one series under the current shift and factor. The channel
        /// comes from _plotType, not from the caller's argument. Any non-channel plot type maps to
        /// ChannelX.
        /// </summary>
        private Series UpdateTimeAndFactorOfSeries(Series series)
        {
            Channel selectedChannel;
            switch (_plotType)
            {
                case PlotTypes.Channel1:
                    selectedChannel = Channel.Channel1;
                    break;
                case PlotTypes.Channel2:
                    selectedChannel = Channel.Channel2;
                    break;
                case PlotTypes.Channel3:
                    selectedChannel = Channel.Channel3;
                    break;
                case PlotTypes.Channel4:
                    selectedChannel = Channel.Channel4;
                    break;
                default:
                    selectedChannel = Channel.ChannelX;
                    break;
            }

            var stackedData = _temMeasurement.StackedVolt[selectedChannel].Data;
            var title = series.Title ?? "";
            // Unstacked series are titled "...:i", so for "Rho A - Channel A1:3" the text after
            // the last colon gives index 3 into UnstackedVolt. Titles without a colon, including a
            // null title, use the stacked voltage.
            var voltData = title.Contains(':') ? _temMeasurement.UnstackedVolt[selectedChannel][int.Parse(title.Substring(title.LastIndexOf(':') + 1))].Data : stackedData;
            var seriesType = series.GetType();
            Series dataSeries;
            // Plain line series are rebuilt from raw voltage with the absolute shift and factor,
            // then converted by VoltToRho. Example: shift 5 and factor 1.1 turn a point (t, v)
            // into (t + 5e-6, v * 1.1) before conversion.
            if (seriesType == typeof(LineSeries))
            {
                dataSeries = new LineSeries()
                {
                    Title = series.Title,
                    Tag = series.Tag,
                    LineStyle = ((LineSeries) series).LineStyle, 
                    Color = ((LineSeries) series).Color
                };
                foreach (var point in voltData)
                {
                    var voltPoint = new Point()
                    {
                        X = point.X + _timeShiftValue[_plotType] * 1e-6,
                        Y = point.Y * _factorValue[_plotType]
                    };
                    var dataPoint = _temMeasurement.VoltToRho(voltPoint);
                    ((LineSeries) dataSeries).Points.Add(new OxyPlot.DataPoint(dataPoint.X, dataPoint.Y));
                }
            }
            else if (seriesType == typeof(ScatterSeries))
            {
                dataSeries = new ScatterSeries()
                {
                    Title = series.Title,
                    Tag = series.Tag
                };
                foreach (var scatterPoint in ((ScatterSeries) series).Points)
                {
                    ((ScatterSeries) dataSeries).Points.Add(new ScatterPoint(scatterPoint.X + ((_timeShiftValue[_plotType] - _previousTimeShiftValue[_plotType]) * 1e-6), scatterPoint.Y * _factorValue[_plotType] / _previousFactorValue[_plotType]));
                }

            }
            else if (seriesType == typeof(ScatterErrorSeries))
            {
                dataSeries = new ScatterErrorSeries()
                {
                    Title = series.Title,
                    Tag = series.Tag
                };

                foreach (var (stackedPoint, stackedVoltPoint) in ((ScatterErrorSeries)series).Points.Zip(stackedData))
                {
                    var voltPoint = new Point()
                    {
                        X = stackedVoltPoint.X + _timeShiftValue[_plotType] * 1e-6,
                        Y = stackedVoltPoint.Y * _factorValue[_plotType]
                    };
                    var dataPoint = _temMeasurement.VoltToRho(voltPoint);

                    ((ScatterErrorSeries) dataSeries).Points.Add((new ScatterErrorPoint(dataPoint.X, dataPoint.Y, stackedPoint.ErrorX,stackedPoint.ErrorY)));
                }
            }
            else
            {
                dataSeries = new LineSeries()
                {
                    Title = series.Title,
                    Tag = series.Tag,
                    LineStyle = ((LineSeries) series).LineStyle, 
                    Color = ((LineSeries) series).Color
                };
                foreach (var point in ((LineSeries)series).Points)
                {
                    ((DataPointSeries)dataSeries).Points.Add(new OxyPlot.DataPoint(point.X + ((_timeShiftValue[_plotType] - _previousTimeShiftValue[_plotType]) * 1e-6), point.Y * _factorValue[_plotType] / _previousFactorValue[_plotType]));
                }
            }

            return dataSeries;
        }

        /// <summary>
        /// Shows only series whose tag matches plotType and the current DataMode. For the shown
        /// series it restores the selection mode and gate information and sets up the axes.
        /// Exceptions become a message dialog; callers do not await this async void method.
        /// </summary>
        private async void HidePlots(PlotTypes plotType)
        {
            try
            {
                foreach (var series in PlotModel.Series)
                {
                    var selectedTag = (Tag)series.Tag;
                    series.IsVisible = plotType == selectedTag.PlotType && selectedTag.DataMode == DataMode;
                    if (plotType == selectedTag.PlotType && selectedTag.DataMode == DataMode)
                    {
                        // SetSelectionMode runs mid-loop, so it sees the visibility values
                        // assigned so far in this pass.
                        if (series.GetType() == (typeof(ScatterSeries)))
                        {
                            SetSelectionMode(selectedTag.SelectionMode);
                        }

                        // Plot types below 16 are cast straight to Channel to read that channel's
                        // stacked apparent resistivity.
                        if ((int)selectedTag.PlotType < 16)
                        {
                            var chl = (Channel)selectedTag.PlotType;
                            var temModel = _temMeasurement.StackedRhoA[chl];

                            // With null or empty data, FirstGate and LastGate keep their previous
                            // values, while DataPointsInUse and RecordingTime are still updated.
                            if (temModel.Data != null && temModel.Data.Count > 0)
                            {
                                FirstGate = temModel.Data.First().X;
                                LastGate = temModel.Data.Last().X;
                            }

                            DataPointsInUse = temModel.DataPointsInUse;
                            RecordingTime = temModel.RecordingTime;

                        }

                        // A DbDt scale gives log-log axes. Channel stacked line series are tagged
                        // DbDt, while waveform series are not and get linear axes in microseconds.
                        bool isLogLog = PlotterMode ? AxisScale == AxisScale.DbDt : selectedTag.AxisScale == AxisScale.DbDt;
                        SetupAxis(isLogLog);
                    }
                }
                // Redraws with data refresh, since points and axes may have changed.
                PlotModel.InvalidatePlot(true);
            }
            catch (Exception e)
            {
                await DialogCoordinator.Instance.ShowMessageAsync(this,"Failure reading data", "Failure while reading data: "+e.Message);
                return;
            }
        }
       
        /// <summary>
        /// Sets up the axis of the plot.
        /// </summary>
        /// <param name="isLogLog">If true uses Logarithmic axis</param>
        private void SetupAxis(bool isLogLog)
        {
            // Axes are cleared and recreated on every call, so any zoom or pan on the old axes is
            // lost.
            if (isLogLog)
            {
                PlotModel.Axes.Clear();
                var logAxis = new LogarithmicAxis
                {
                    UseSuperExponentialFormat = true,
                    Title = "Apparent Resistivity [Ohm]",
                    MajorGridlineStyle = LineStyle.Dash,
                    MinorGridlineStyle = LineStyle.Dash,
                    MinorStep = 10
                };

                var horizontalLogAxis = new LogarithmicAxis
                {
                    UseSuperExponentialFormat = true,
                    Position = AxisPosition.Bottom,
                    Title = "Time [s]",
                    MajorGridlineStyle = LineStyle.Dash,
                    MinorGridlineStyle = LineStyle.Dash,
                    MinorStep = 10
                };

                PlotModel.Axes.Add(logAxis);
                PlotModel.Axes.Add(horizontalLogAxis);
            }
            else
            {
                PlotModel.Axes.Clear();
                var linAxis = new LinearAxis
                {
                    Title = "Normalized Arbitrary Units",
                    MajorGridlineStyle = LineStyle.Dash,
                    MinorGridlineStyle = LineStyle.Dash
                };

                var horizontalLinAxis = new LinearAxis
                {
                    Title = "Time [us]",
                    MajorGridlineStyle = LineStyle.Dash,
                    MinorGridlineStyle = LineStyle.Dash,
                    Position = AxisPosition.Bottom
                };
                PlotModel.Axes.Add(linAxis);
                PlotModel.Axes.Add(horizontalLinAxis);
            }
        }

        /// <summary>
        /// Builds a new PlotModel locally and publishes it once at the end. A missing waveform key
        /// or any other exception goes to the catch and yields false.
        /// </summary>
        private async Task<bool> CreatePlotModelAsync()
        {
            var success = false;
            var availablePlotTypes = new List<PlotTypes>();

            // The outer await ends once the lambda returns its Task. On success the lambda has no
            // await, so success is set before this method returns.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    // PlotType assignments inside this block act on whatever PlotModel still
                    // holds, the previous model or null, until the new one is published below.
                    var plotModel = new PlotModel();

                    PlotType = PlotTypes.LmOnRampWaveForm;

                    // Each waveform gets a hidden line of its integrated data and an empty marker
                    // scatter series tagged NoSelection. Clicks fill it, and WaveFormEnabledCheck
                    // later looks it up.
                    plotModel.Series.Add(CreateLineSeries("Low moment on ramp waveform",
                        new Tag() { PlotType = PlotTypes.LmOnRampWaveForm, DataMode = DataMode.Stacked },
                        _waveFormData[PlotTypes.LmOnRampWaveForm].Item1.IntegratedData));

                    plotModel.Series.Add(new ScatterSeries()
                    {
                        MarkerSize = MarkerSize,
                        MarkerType = MarkerType.Circle,
                        MarkerFill = OxyColors.SkyBlue,
                        MarkerStroke = OxyColors.Blue,
                        Tag = new Tag() { PlotType = PlotTypes.LmOnRampWaveForm, SelectionMode = SelectionMode.NoSelection, DataMode = DataMode.Stacked },
                    });

                    availablePlotTypes.Add(PlotTypes.LmOnRampWaveForm);

                    plotModel.Series.Add(CreateLineSeries("Low moment off ramp waveform",
                        new Tag() { PlotType = PlotTypes.LmOffRampWaveForm, DataMode = DataMode.Stacked },
                        _waveFormData[PlotTypes.LmOffRampWaveForm].Item1.IntegratedData));

                    plotModel.Series.Add(new ScatterSeries()
                    {
                        MarkerSize = MarkerSize,
                        MarkerType = MarkerType.Circle,
                        MarkerFill = OxyColors.SkyBlue,
                        MarkerStroke = OxyColors.Blue,

                        Tag = new Tag() { PlotType = PlotTypes.LmOffRampWaveForm, SelectionMode = SelectionMode.NoSelection, DataMode = DataMode.Stacked },
                    });

                    availablePlotTypes.Add(PlotTypes.LmOffRampWaveForm);

                    plotModel.Series.Add(CreateLineSeries("High moment on ramp waveform",
                        new Tag() { PlotType = PlotTypes.HmOnRampWaveForm, DataMode = DataMode.Stacked },
                        _waveFormData[PlotTypes.HmOnRampWaveForm].Item1.IntegratedData));

                    plotModel.Series.Add(new ScatterSeries()
                    {
                        MarkerSize = MarkerSize,
                        MarkerType = MarkerType.Circle,
                        MarkerFill = OxyColors.SkyBlue,
                        MarkerStroke = OxyColors.Blue,
                        Tag = new Tag() { PlotType = PlotTypes.HmOnRampWaveForm, SelectionMode = SelectionMode.NoSelection, DataMode = DataMode.Stacked }
                    });

                    availablePlotTypes.Add(PlotTypes.HmOnRampWaveForm);

                    plotModel.Series.Add(CreateLineSeries("High moment off ramp waveform",
                        new Tag() { PlotType = PlotTypes.HmOffRampWaveForm, DataMode = DataMode.Stacked },
                        _waveFormData[PlotTypes.HmOffRampWaveForm].Item1.IntegratedData));

                    plotModel.Series.Add(new ScatterSeries()
                    {
                        MarkerSize = MarkerSize,
                        MarkerType = MarkerType.Circle,
                        MarkerFill = OxyColors.SkyBlue,
                        MarkerStroke = OxyColors.Blue,
                        Tag = new Tag() { PlotType = PlotTypes.HmOffRampWaveForm, SelectionMode = SelectionMode.NoSelection, DataMode = DataMode.Stacked }
                    });

                    availablePlotTypes.Add(PlotTypes.HmOffRampWaveForm);

                    // Per channel: a stacked apparent-resistivity line tagged DbDt and Stacked, an
                    // empty marker series, and a standard-deviation error series. It also adds one
                    // line per unstacked record, whose ":i" title suffix
                    // UpdateTimeAndFactorOfSeries parses.
                    foreach (var channel in _temMeasurement.StackedRhoA)
                    {
                        // The label number is the channel's enum value plus one, e.g. value 0
                        // gives "Channel A1".
                        plotModel.Series.Add(CreateLineSeries($"Stacked Rho A - Channel A{((int) channel.Key) + 1}", new Tag() { PlotType = (PlotTypes)channel.Key, AxisScale = AxisScale.DbDt, DataMode = DataMode.Stacked }, _temMeasurement.StackedRhoA[channel.Key].Data));
                        plotModel.Series.Add(new ScatterSeries() { Tag = new Tag() { PlotType = (PlotTypes)channel.Key, } });
                        plotModel.Series.Add(CreateScatterErrorSeries("Standard Deviation", new Tag() { PlotType = (PlotTypes)channel.Key }, _temMeasurement.StackedRhoA[channel.Key].Data, _temMeasurement.RhoAStd[channel.Key]));
                        
                        for (int i = 0; i < _temMeasurement.UnstackedRhoA[channel.Key].Count; i++)
                        {
                            plotModel.Series.Add(CreateLineSeries($"Rho A - Channel A{((int) channel.Key) + 1}:{i}", new Tag() { PlotType = (PlotTypes)channel.Key }, _temMeasurement.UnstackedRhoA[channel.Key][i].Data));
                        }

                        PlotType = (PlotTypes)channel.Key;
                        availablePlotTypes.Add((PlotTypes)channel.Key);
                        DataLoaded = true;
                    }


                    // Publishes the model, then exposes only channel plot types. Selecting
                    // HmOffRampWaveForm runs HidePlots on the new model and shows that waveform
                    // first.
                    PlotModel = plotModel;
                    AvailableChannels = availablePlotTypes.Where(plotType => (int)plotType < 16).ToList();
                    PlotType = PlotTypes.HmOffRampWaveForm;
                    success = true;
                }
                catch (Exception e)
                {
                    success = false;
                    await DialogCoordinator.Instance.ShowMessageAsync(this, "Failure creating plots", "Failure while creating plots of tem data: " + e.Message);
                    return;
                }
            });
            
            return success;
        }

        /// <summary>
        /// Pairs data[i] with std[i].Y as the vertical error bar, with zero horizontal error. std
        /// must have at least data.Count items, or indexing throws.
        /// </summary>
        private ScatterErrorSeries CreateScatterErrorSeries(string title, Tag tag, IList<Point> data, IList<Point> std)
        {
            var sSeries = new ScatterErrorSeries()
            {
                Title = title,
                Tag = tag,
            };

            for (int i = 0; i < data.Count; ++i)
            {
                sSeries.Points.Add(new ScatterErrorPoint(data[i].X, data[i].Y, 0, std[i].Y));
            }
            return  sSeries;
        }

        /// <summary>
        /// Creates the line series.
        /// </summary>
        /// <param name="title">The title of the series.</param>
        /// <param name="data">The data of the series.</param>
        /// <param name="lineThickness">The line thickness.</param>
        /// <param name="lineStyle">The line style.</param>
        /// <returns></returns>
        private LineSeries CreateLineSeries(string title, Tag tag, IList<Point> data, double lineThickness = 1, LineStyle lineStyle = LineStyle.Dash)
        {
            // Starts hidden; HidePlots decides visibility from the tag.
            var lineSeries = new LineSeries
            {
                Title = title,
                Color = OxyColors.Black,
                StrokeThickness = lineThickness,
                LineStyle = lineStyle,
                Tag = tag,
                IsVisible = false
            };

            foreach (var item in data)
                lineSeries.Points.Add(new DataPoint(item.X, item.Y));

            // Left clicks toggle a marker at the nearest line point in the scatter series with the
            // same plot type. The new marker count sets the selection mode.
            lineSeries.MouseDown += (sender, args) =>
            {
                if (args.ChangedButton != OxyMouseButton.Left) return;
                var plotType = GetTemPlotType(lineSeries);
                ScatterSeries selectedSeries = null;

                // If several scatter series share the plot type, the last one found is used.
                foreach (var series in PlotModel.Series)
                {
                    if (GetTemPlotType(series) == plotType
                        && series.GetType() == typeof(ScatterSeries))
                    {
                        selectedSeries = (ScatterSeries)series;
                    }
                }

                if (selectedSeries == null)
                {
                    return;
                }

                // The hit index can fall between points. Math.Round rounds half to even, so 4.6
                // gives 5 and 4.5 gives 4.
                var indexOfNearestPoint = (int)Math.Round(args.HitTestResult.Index);
                ScatterPoint nearestPoint = null;
                try
                {
                    // Markers store their point index in Tag. Unboxing a null Tag throws
                    // NullReferenceException, which is caught and leaves nearestPoint null.
                    nearestPoint = selectedSeries?.Points.Find(x => (int)x.Tag == indexOfNearestPoint);
                }
                catch (NullReferenceException)
                {
                    //Do nothing
                }

                // Point index stored as both Value and Tag; later code reads Tag as the index into
                // the line series.
                var newMarker = new ScatterPoint(lineSeries.Points[indexOfNearestPoint].X, lineSeries.Points[indexOfNearestPoint].Y, MarkerSize, indexOfNearestPoint, indexOfNearestPoint);

                var selectedTag = (Tag)selectedSeries?.Tag;
                // Ramp mode: clicking an existing marker removes it, otherwise a marker is added
                // while fewer than 10 exist. Removing the last marker leaves ramp mode.
                if (selectedTag != null && selectedTag.SelectionMode == SelectionMode.RampSelection)
                {
                    if (nearestPoint != null)
                    {
                        selectedSeries.Points.Remove(nearestPoint);
                    }
                    else if (selectedSeries.Points.Count < MaxRampMarkers)
                    {
                        selectedSeries.Points.Add(newMarker);
                    }

                    if (selectedSeries.Points.Count == 0)
                    {
                        SetSelectionMode(SelectionMode.NoSelection);
                    }
                }
                else
                {
                    // Point mode: up to 2 markers. The count sets the mode: 1 SinglePoint, 2
                    // DualPoint, 0 NoSelection.
                    if (nearestPoint != null)
                    {
                        selectedSeries.Points.Remove(nearestPoint);
                    }
                    else if (selectedSeries.Points.Count < MaxRampMarkers / 5)
                    {
                        selectedSeries.Points.Add(newMarker);
                    }

                    if (selectedSeries.Points.Count == 1)
                    {
                        SetSelectionMode(SelectionMode.SinglePoint);
                    }
                    else if (selectedSeries.Points.Count == 2)
                    {
                        SetSelectionMode(SelectionMode.DualPoint);
                    }
                    else if (selectedSeries.Points.Count == 0)
                    {
                        SetSelectionMode(SelectionMode.NoSelection);
                    }
                }

                // Re-zeroes the line's time axis at the leftmost marker whenever any markers
                // remain.
                if (selectedSeries.Points.Count > 0)
                    ResetAxis(lineSeries, selectedSeries);

                WaveFormEnabledCheck();

                PlotModel.InvalidatePlot(true);
                // Marks the click consumed so OxyPlot does not also treat it as a pan or other
                // default action.
                args.Handled = true;
            };

            return lineSeries;
        }

        /// <summary>
        /// Shifts the line series left so the leftmost marker sits at X = 0, and moves each marker
        /// whose Tag matches a point index by the same amount. Example: markers at 12 and 20 give
        /// offset 12, so the markers end at 0 and 8.
        /// </summary>
        private void ResetAxis(LineSeries dataSeries, ScatterSeries selectedSeries)
        {
            // Once the leftmost marker is at 0, later calls shift by 0 unless a marker is added
            // further left.
            var selectedOffset = selectedSeries.Points.Min(x => x.X);
            // ReSharper disable once ForCanBeConvertedToForeach No, can't use foreach since list is editied within the loop.
            for (var i = 0; i < dataSeries.Points.Count; i++)
            {
                dataSeries.Points[i] = new DataPoint(dataSeries.Points[i].X - selectedOffset,
                    dataSeries.Points[i].Y);

                // ReSharper disable once ForCanBeConvertedToForeach No, can't use foreach since list is editied within the loop.
                for (var j = 0; j < selectedSeries.Points.Count; j++)
                {
                    if ((int)selectedSeries.Points[j].Tag != i) continue;
                    selectedSeries.Points[j] = new ScatterPoint(selectedSeries.Points[j].X - selectedOffset,
                        selectedSeries.Points[j].Y, selectedSeries.Points[j].Size, selectedSeries.Points[j].Value,
                        selectedSeries.Points[j].Tag);
                }
            }
        }

        /// <summary>
        /// Enables the LM or HM fit only when both that moment's on-ramp and off-ramp marker series
        /// are tagged RampSelection. First throws if any of the four marker series is absent.
        /// </summary>
        private void WaveFormEnabledCheck()
        {
            var onRampLmSeries = PlotModel.Series.First(x => GetTemPlotType(x) == PlotTypes.LmOnRampWaveForm &&
                                     x.GetType() == typeof(ScatterSeries));

            var offRampLmSeries = PlotModel.Series.First(x => GetTemPlotType(x) == PlotTypes.LmOffRampWaveForm &&
                                     x.GetType() == typeof(ScatterSeries));

            CalculateLmWaveFormEnabled = GetSelectionMode(onRampLmSeries) == SelectionMode.RampSelection &&
                GetSelectionMode(offRampLmSeries) == SelectionMode.RampSelection;

            var onRampHmSeries = PlotModel.Series.First(x => GetTemPlotType(x) == PlotTypes.HmOnRampWaveForm &&
                                  x.GetType() == typeof(ScatterSeries));
            var offRampHmSeries = PlotModel.Series.First(x => GetTemPlotType(x) == PlotTypes.HmOffRampWaveForm &&
                                   x.GetType() == typeof(ScatterSeries));

            CalculateHmWaveFormEnabled = GetSelectionMode(onRampHmSeries) == SelectionMode.RampSelection &&
                                          GetSelectionMode(offRampHmSeries) == SelectionMode.RampSelection;
        }

        /// <summary>
        /// Stores the mode on the first visible line series and the first visible scatter series,
        /// then mirrors it in SelectionMode. First throws when nothing of that type is visible.
        /// </summary>
        private void SetSelectionMode(SelectionMode selectionMode)
        {
            var lineSeries = (LineSeries)PlotModel.Series.First(x => x.IsVisible && x.GetType() == typeof(LineSeries));
            var scatterSeries = (ScatterSeries)PlotModel.Series.First(x => x.IsVisible && x.GetType() == typeof(ScatterSeries));

            ((Tag)lineSeries.Tag).SelectionMode = selectionMode;
            ((Tag)scatterSeries.Tag).SelectionMode = selectionMode;
            SelectionMode = selectionMode;
        }
    #endregion

    #region Commands

        /// <summary>
        /// Each read of this expression-bodied property creates a new RelayCommand. The load path
        /// is: config JSON, four waveforms each deserialized and integrated, the measurement, the
        /// forward setup, then CreatePlotModelAsync.
        /// </summary>
        public ICommand OpenFileCommand => new RelayCommand(async p =>
        {
            DataLoaded = false;

            try
            {
                using (var ofd = new System.Windows.Forms.OpenFileDialog())
                {
                    ofd.Title = "Select config file";
                    ofd.Filter = "Json files (*.json)|*.json";

                    // Cancelling returns with DataLoaded false, leaving the current data and plots
                    // untouched.
                    if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    // Replaced only after a file is chosen. A failure in a later step still leaves
                    // this dictionary partly filled.
                    _waveFormData = new Dictionary<PlotTypes, Tuple<Waveform, DataProcessingSteps>>();

                    FilesLib.FileInfo fileInfo = new FilesLib.FileInfo();
                    fileInfo.DeserializeFileInfoJson(ofd.FileName);

                    var lmOnRampWaveForm = new Waveform();
                    lmOnRampWaveForm.DeserializeTxtToData(fileInfo.Paths.WaveformPaths.LM.OnRamp);
                    lmOnRampWaveForm.IntegrateData();
                    _waveFormData.Add(PlotTypes.LmOnRampWaveForm, new Tuple<Waveform, DataProcessingSteps>(lmOnRampWaveForm, new DataProcessingSteps()));

                    var lmOffRampWaveForm = new Waveform();
                    lmOffRampWaveForm.DeserializeTxtToData(fileInfo.Paths.WaveformPaths.LM.OffRamp);
                    lmOffRampWaveForm.IntegrateData();
                    _waveFormData.Add(PlotTypes.LmOffRampWaveForm, new Tuple<Waveform, DataProcessingSteps>(lmOffRampWaveForm, new DataProcessingSteps()));

                    var hmOnRampWaveForm = new Waveform();
                    hmOnRampWaveForm.DeserializeTxtToData(fileInfo.Paths.WaveformPaths.HM.OnRamp);
                    hmOnRampWaveForm.IntegrateData();
                    _waveFormData.Add(PlotTypes.HmOnRampWaveForm, new Tuple<Waveform, DataProcessingSteps>(hmOnRampWaveForm, new DataProcessingSteps()));

                    var hmOffRampWaveForm = new Waveform();
                    hmOffRampWaveForm.DeserializeTxtToData(fileInfo.Paths.WaveformPaths.HM.OffRamp);
                    hmOffRampWaveForm.IntegrateData();
                    _waveFormData.Add(PlotTypes.HmOffRampWaveForm, new Tuple<Waveform, DataProcessingSteps>(hmOffRampWaveForm, new DataProcessingSteps()));

                    _temMeasurement = new TemMeasurement();
                    _temMeasurement.LoadData(fileInfo.Paths.UsfPath);
                    _forward = new ForwardCalculation();
                    _forward.SetDirToAarhusInv(Environment.CurrentDirectory + "\\AarhusInv");

                    // DataLoaded ends as CreatePlotModelAsync's result, false if plot creation
                    // failed.
                    DataLoaded = await CreatePlotModelAsync();

                }
            }
            catch (Exception e)
            {
                await DialogCoordinator.Instance.ShowMessageAsync(this, "Failure reading data", "Failure while reading data: "+e.Message);
            }
        }, p => true);

        /// <summary>
        /// Edits the first visible line series using marker Tags as point indices. The param is
        /// cast to SelectionMode, and any other value removes nothing but still normalizes and
        /// clears. Each removal is logged as (RemovePoints, start, count) on that plot type's
        /// processing steps.
        /// </summary>
        public ICommand RemoveData => new RelayCommand(param =>
        {
            var waveFormSeries = (LineSeries)PlotModel.Series.First(x => x.IsVisible && x.GetType() == typeof(LineSeries));
            var selectSeries = (ScatterSeries)PlotModel.Series.First(x => x.IsVisible && x.GetType() == typeof(ScatterSeries));

            switch ((SelectionMode)param)
            {
                case SelectionMode.Before:
                    // Before: removes indices 0 up to but not including the marker. Tag 5 removes
                    // points 0–4 and keeps the marked point.
                    var selectedDataBeforeInt = (int)selectSeries.Points[0].Tag;
                    waveFormSeries.Points.RemoveRange(0, selectedDataBeforeInt);
                    _waveFormData[GetTemPlotType(waveFormSeries)].Item2.ProcessingSteps.Add(new Tuple<ProcessingType, int, int>(ProcessingType.RemovePoints, 0, selectedDataBeforeInt));

                    break;
                case SelectionMode.After:
                    // After: removes from the marker to the end, including it. With 100 points and
                    // tag 40, points 40–99 go, a count of 60.
                    var firstIndex = (int)selectSeries.Points[0].Tag;
                    var nrOfData = waveFormSeries.Points.Count;
                    waveFormSeries.Points.RemoveRange(firstIndex, nrOfData - firstIndex);
                    _waveFormData[GetTemPlotType(waveFormSeries)].Item2.ProcessingSteps.Add(new Tuple<ProcessingType, int, int>(ProcessingType.RemovePoints, firstIndex, nrOfData - firstIndex));
                    break;
                case SelectionMode.Between:
                    // Between: removes from the smaller index up to but not including the larger,
                    // in either click order. Markers at 30 and 10 remove points 10–29.
                    var index1 = (int)selectSeries.Points[0].Tag;
                    var index2 = (int)selectSeries.Points[1].Tag;

                    if (index1 < index2)
                    {
                        waveFormSeries.Points.RemoveRange(index1, index2 - index1);
                        _waveFormData[GetTemPlotType(waveFormSeries)].Item2.ProcessingSteps.Add(new Tuple<ProcessingType, int, int>(ProcessingType.RemovePoints, index1, index2 - index1));
                    }
                    else
                    {
                        waveFormSeries.Points.RemoveRange(index2, index1 - index2);
                        _waveFormData[GetTemPlotType(waveFormSeries)].Item2.ProcessingSteps.Add(new Tuple<ProcessingType, int, int>(ProcessingType.RemovePoints, index2, index1 - index2));
                    }

                    break;
            }

            // The remaining points are rescaled to 0–1, then markers and selection are cleared
            // because their indices no longer match.
            NormalizeData(waveFormSeries);
            selectSeries.Points.Clear();
            SetSelectionMode(SelectionMode.NoSelection);
            PlotModel.ResetAllAxes();
            PlotModel.InvalidatePlot(true);
        }, p => true);

        /// <summary>
        /// Takes two point indices from the markers, computes the Y change per index between them,
        /// and subtracts slope × index from every point. Example: index 10 at 0.2 and index 30 at
        /// 0.6 give slope 0.02, so point 50 drops by 1.0.
        /// </summary>
        public ICommand RemoveOffset => new RelayCommand(param =>
        {
            var waveFormSeries = (LineSeries) PlotModel.Series.First(x => x.IsVisible && x.GetType() == typeof(LineSeries));
            var selectSeries = (ScatterSeries) PlotModel.Series.First(x => x.IsVisible && x.GetType() == typeof(ScatterSeries));
            var x1 = 0;
            var x2 = 0;

            var selectionMode = (SelectionMode) param;
            switch (selectionMode)
            {
                case SelectionMode.Before:
                    x1 = 0;
                    x2 = (int)selectSeries.Points[0].Tag;
                    break;
                case SelectionMode.After:
                    x1 = (int)selectSeries.Points[0].Tag;
                    // After uses the marker and the last point index.
                    x2 = waveFormSeries.Points.Count - 1;
                    break;
                case SelectionMode.Between:
                    x1 = (int)selectSeries.Points[0].Tag;
                    x2 = (int) selectSeries.Points[1].Tag;
                    // Between orders the two indices so x1 ≤ x2.
                    if (x1 > x2)
                    {
                        var temp = x1;
                        x1 = x2;
                        x2 = temp;
                    }

                    break;
            }

            var y1 = waveFormSeries.Points[x1];
            var y2 = waveFormSeries.Points[x2];

            var slope = (y2.Y - y1.Y) / (x2 - x1);

            for (var i = 0; i < waveFormSeries.Points.Count; i++)
            {
                waveFormSeries.Points[i] = new DataPoint(waveFormSeries.Points[i].X, waveFormSeries.Points[i].Y - slope * i);
            }

            // This step is logged as (RemoveOffset, x1, x2), with two indices rather than start
            // and count.
            _waveFormData[GetTemPlotType(waveFormSeries)].Item2.ProcessingSteps.Add(new Tuple<ProcessingType, int, int>(ProcessingType.RemoveOffset, x1, x2));
            NormalizeData(waveFormSeries);
            selectSeries.Points.Clear();
            SetSelectionMode(SelectionMode.NoSelection);
            PlotModel.ResetAllAxes();
            PlotModel.InvalidatePlot(true);

        }, p => true);

        /// <summary>
        /// Min-max rescales Y into 0–1; e.g. Y from -2 to 6 maps 2 to 0.5. Min throws on an empty
        /// series.
        /// </summary>
        private void NormalizeData(LineSeries series)
        {
            var min = series.Points.Min(x => x.Y);
            var max = series.Points.Max(x => x.Y);

            for (var i = 0; i < series.Points.Count; ++i)
            {
                var value = series.Points[i].Y;
                series.Points[i] = new DataPoint(series.Points[i].X, (value - min) / (max - min));
            }
        }

        /// <summary>
        /// Needs two markers. It pins the first marker to Y 1 and the second to 0 if the first is
        /// higher, otherwise 0 and 1. It then adds evenly spaced markers between them and switches
        /// to ramp selection.
        /// </summary>
        public ICommand MakeRamp => new RelayCommand(param =>
        {
            var waveFormSeries = (LineSeries)PlotModel.Series.First(x => x.IsVisible && x.GetType() == typeof(LineSeries));
            var selectSeries = (ScatterSeries)PlotModel.Series.First(x => x.IsVisible && x.GetType() == typeof(ScatterSeries));

            // x1 and x2 are the smaller and larger marker indices, independent of click order.
            var x1 = (int)selectSeries.Points[0].Tag < (int)selectSeries.Points[1].Tag ? (int)selectSeries.Points[0].Tag : (int)selectSeries.Points[1].Tag;
            var x2 = (int)selectSeries.Points[0].Tag > (int)selectSeries.Points[1].Tag ? (int)selectSeries.Points[0].Tag : (int)selectSeries.Points[1].Tag;
            var range = x2 - x1;

            if (selectSeries.Points[0].Y > selectSeries.Points[1].Y)
            {
                // The constructor's NaN size and value are overwritten by the initializer, which
                // copies Tag, Size and Value from the original marker.
                var newStartPoint = new ScatterPoint(selectSeries.Points[0].X, 1.0, double.NaN, double.NaN, null)
                {
                    Tag = selectSeries.Points[0].Tag,
                    Size = selectSeries.Points[0].Size,
                    Value = selectSeries.Points[0].Value
                };
                selectSeries.Points[0] = newStartPoint;

                var newEndPoint = new ScatterPoint(selectSeries.Points[1].X, 0.0, double.NaN, double.NaN, null)
                {
                    Tag = selectSeries.Points[1].Tag,
                    Size = selectSeries.Points[1].Size,
                    Value = selectSeries.Points[1].Value
                };
                selectSeries.Points[1] = newEndPoint;
            }
            else
            {
                var newStartPoint = new ScatterPoint(selectSeries.Points[0].X, 0.0, double.NaN, double.NaN, null)
                {
                    Tag = selectSeries.Points[0].Tag,
                    Size = selectSeries.Points[0].Size,
                    Value = selectSeries.Points[0].Value
                };
                selectSeries.Points[0] = newStartPoint;

                var newEndPoint = new ScatterPoint(selectSeries.Points[1].X, 1.0, double.NaN, double.NaN, null)
                {
                    Tag = selectSeries.Points[1].Tag,
                    Size = selectSeries.Points[1].Size,
                    Value = selectSeries.Points[1].Value
                };
                selectSeries.Points[1] = newEndPoint;
            }
            
            // Step is 1 for ranges up to 10, otherwise ceil(range / 10). Range 25 gives step 3, so
            // x1 = 0 and x2 = 25 add markers at 3, 6, …, 21, seven of them.
            var step = range <= 10 ? 1 : (int)Math.Ceiling(((double)range) / 10);

            for (var i = x1 + step; i < x2 - step; i += step)
            {
                var dataPoint = waveFormSeries.Points[i];
                // Intermediate markers take the waveform's own Y, while only the two end markers
                // are forced to 0 and 1.
                selectSeries.Points.Add(new ScatterPoint(dataPoint.X, dataPoint.Y, MarkerSize, i, i));
            }
            PlotModel.ResetAllAxes();
            PlotModel.InvalidatePlot(true);
            // The mode is stored on the tags before WaveFormEnabledCheck reads it, so the fit
            // buttons update.
            SetSelectionMode(SelectionMode.RampSelection);
            WaveFormEnabledCheck();
        }, p => true);

        /// <summary>
        /// Removes all markers from the visible scatter series and leaves ramp mode, which disables
        /// the matching fit.
        /// </summary>
        public ICommand ClearRamp => new RelayCommand(p =>
        {
            var selectSeries = (ScatterSeries)PlotModel.Series.First(x => x.IsVisible && x.GetType() == typeof(ScatterSeries));
            selectSeries.Points.Clear();
            PlotModel.InvalidatePlot(true);
            SetSelectionMode(SelectionMode.NoSelection);
            WaveFormEnabledCheck();
        }, p => true);

        /// <summary>
        /// Reads both LM marker lists, shifts each so its first marker is X = 0, and sorts them by
        /// X. The dialog picks channels. The selected channels' averages feed CalculateModelCurve,
        /// and the result replaces any earlier LM model series.
        /// </summary>
        public ICommand CalculateLmWaveForm => new RelayCommand(async p =>
        {
            List<ScatterPoint> offScatterData = null;
            List<ScatterPoint> onScatterData = null;

            foreach (var series in PlotModel.Series)
            {
                var type = GetTemPlotType(series);
                if (series.GetType() != typeof(ScatterSeries))
                    continue;

                switch (type)
                {
                    case PlotTypes.LmOffRampWaveForm:
                        offScatterData = ((ScatterSeries)series).Points;
                        break;
                    case PlotTypes.LmOnRampWaveForm:
                        onScatterData = ((ScatterSeries)series).Points;
                        break;
                }
            }

            // Null only when no LM marker series exists at all; that case shows a message.
            if (onScatterData is null || offScatterData is null)
            {
                await DialogCoordinator.Instance.ShowMessageAsync(this, "Faulty data", "Both onRamp and offRamp data must be available for WaveFormModel calculation");
                return;
            }

            var lmOnData = new List<Point>();
            var lmOffData = new List<Point>();

            // The offset is the first marker in list order, which need not be the smallest X.
            var offsetOnRamp = onScatterData[0].X;
            var offsetOffRamp = offScatterData[0].X;

            onScatterData.ForEach(scatterPoint => { lmOnData.Add(new Point { X = scatterPoint.X - offsetOnRamp, Y = scatterPoint.Y }); });
            offScatterData.ForEach(scatterPoint => { lmOffData.Add(new Point { X = scatterPoint.X - offsetOffRamp, Y = scatterPoint.Y }); });

            lmOnData.Sort((a, b) => a.X.CompareTo(b.X));
            lmOffData.Sort((a, b) => a.X.CompareTo(b.X));
            
            var wfModel = new WaveformModel { OnRamp = lmOnData, OffRamp = lmOffData };
            
            var dialog = new WaveFormModelDialogView(this);
            var viewModel = (WaveFormModelViewModel) dialog.DataContext;
            viewModel.WaveForm = "LM";
            viewModel.TemMeasurement = _temMeasurement;

            await DialogCoordinator.Instance.ShowMetroDialogAsync(this, dialog);
            // Waits until the dialog's view model reports closing before reading its channel
            // selection.
            await viewModel.AwaitCloseTask;

            var nrOfChannelsSelected = viewModel.Channels.Count(x => x.Selected);
            if (nrOfChannelsSelected == 0)
            {
                await DialogCoordinator.Instance.ShowMessageAsync(this, "No channel selected", "There must be at least 1 channel selected for the WaveFormModel calculation");
            }
            else
            {
                // Plain averages over the selected channels. OnTime values 4 and 6 give 5, passed
                // on as -5e6; Frequency is scaled by 1e-6.
                var currentTOff = viewModel.Channels.Where(x => x.Selected).Sum(x => x.OnTime) / nrOfChannelsSelected;
                var currentFAvg = viewModel.Channels.Where(x => x.Selected).Sum(x => x.Frequency) / nrOfChannelsSelected;

                wfModel.CalculateModelCurve((currentFAvg) * 1e-6, currentTOff * -1e6);

                // Only one LM model series is kept. The new series' tag holds the dialog's channel
                // list, which ForwardCalculation and the save helpers filter on.
                var listOfObjectsToRemove = PlotModel.Series.Where(x => ((Tag)x.Tag).PlotType == PlotTypes.LmWaveFormModel).ToArray();
                foreach (var item in listOfObjectsToRemove)
                {
                    PlotModel.Series.Remove(item);
                }

                PlotModel.Series.Add(CreateLineSeries("Low moment waveform model", new Tag()
                {
                    PlotType = PlotTypes.LmWaveFormModel,
                    Channels = viewModel.Channels
                }, wfModel.Curve, 1, LineStyle.Dash));

                // Switching PlotType to the model shows the new series through HidePlots.
                PlotType = PlotTypes.LmWaveFormModel;
            }
        }, p => true);

        /// <summary>
        /// Same flow as the LM fit for the HM markers, except that missing marker series return
        /// with no message.
        /// </summary>
        public ICommand CalculateHmWaveForm => new RelayCommand(async p =>
        {
            List<ScatterPoint> offRampScatterData = null;
            List<ScatterPoint> onRampScatterData = null;

            foreach (var series in PlotModel.Series)
            {
                var type = GetTemPlotType(series);
                if (series.GetType() != typeof(ScatterSeries))
                    continue;

                switch (type)
                {
                    case PlotTypes.HmOnRampWaveForm:
                        onRampScatterData = ((ScatterSeries)series).Points;
                        break;
                    case PlotTypes.HmOffRampWaveForm:
                        offRampScatterData = ((ScatterSeries)series).Points;
                        break;
                }
            }

            if (onRampScatterData is null || offRampScatterData is null)
            {
                return;
            }

            var onRampData = new List<Point>();
            var offRampData = new List<Point>();

            // Each point subtracts the list's first X, read fresh on each call; the list is
            // unchanged meanwhile, so the offset is constant.
            onRampScatterData.ForEach(scatterPoint => { onRampData.Add(new Point { X = scatterPoint.X - onRampScatterData[0].X, Y = scatterPoint.Y }); });
            offRampScatterData.ForEach(scatterPoint => { offRampData.Add(new Point { X = scatterPoint.X - offRampScatterData[0].X, Y = scatterPoint.Y }); });

            onRampData.Sort((a, b) => a.X.CompareTo(b.X));
            offRampData.Sort((a, b) => a.X.CompareTo(b.X));

            var wfModel = new WaveformModel { OnRamp = onRampData, OffRamp = offRampData };

            var dialog = new WaveFormModelDialogView(this);
            var viewModel = (WaveFormModelViewModel)dialog.DataContext;
            viewModel.WaveForm = "HM";
            viewModel.TemMeasurement = _temMeasurement;

            await DialogCoordinator.Instance.ShowMetroDialogAsync(this, dialog);
            await viewModel.AwaitCloseTask;

            var nrOfChannelsSelected = viewModel.Channels.Count(x => x.Selected);
            if (nrOfChannelsSelected == 0)
            {
                await DialogCoordinator.Instance.ShowMessageAsync(this, "No channel selected", "There must be at least 1 channel selected for the WaveFormModel calculation");
            }
            else
            {
                var currentTOff = viewModel.Channels.Where(x => x.Selected).Sum(x => x.OnTime) / nrOfChannelsSelected;
                var currentFAvg = viewModel.Channels.Where(x => x.Selected).Sum(x => x.Frequency) / nrOfChannelsSelected;

                wfModel.CalculateModelCurve((currentFAvg) *1e-6 , currentTOff * -1e6);

                var listOfObjectsToRemove = PlotModel.Series.Where(x => ((Tag)x.Tag).PlotType == PlotTypes.HmWaveFormModel).ToArray();
                foreach (var item in listOfObjectsToRemove)
                {
                    PlotModel.Series.Remove(item);
                }

                PlotModel.Series.Add(CreateLineSeries("High moment waveform model", new Tag()
                {
                    PlotType = PlotTypes.HmWaveFormModel,
                    Channels = viewModel.Channels
                }, wfModel.Curve, 1, LineStyle.Dash));

                PlotType = PlotTypes.HmWaveFormModel;
            }
        }, p => true);
        
        /// <summary>
        /// Runs only while a channel is shown. It gathers every LM or HM model series whose
        /// selected channels include this one into a single curve, with X scaled by 1e-6. If both
        /// models match, their points are concatenated.
        /// </summary>
        public ICommand ForwardCalculation => new RelayCommand(async p =>
        {
            Channel selectedChannel;
            switch (_plotType)
            {
                case PlotTypes.Channel1:
                    selectedChannel = Channel.Channel1;
                    break;
                case PlotTypes.Channel2:
                    selectedChannel = Channel.Channel2;
                    break;
                case PlotTypes.Channel3:
                    selectedChannel = Channel.Channel3;
                    break;
                case PlotTypes.Channel4:
                    selectedChannel = Channel.Channel4;
                    break;
                default:
                    selectedChannel = Channel.ChannelX;
                    break;
            }

            if (selectedChannel == Channel.ChannelX)
            {
                return;
            }

            var wfModel = new WaveformModel();

            foreach (var series in PlotModel.Series)
            {
                var channels = ((Tag) series.Tag).Channels;
                if(channels is null)
                    continue;
                var type = ((Tag) series.Tag).PlotType;
                if (!(type == PlotTypes.HmWaveFormModel || type == PlotTypes.LmWaveFormModel))
                    continue;
                if(!channels.Where(x=>x.Selected).Select(x=>x.ChannelName).Contains(selectedChannel))
                    continue;
                var lineSeries = ((LineSeries) series);
                foreach (var dataPoint in lineSeries.Points)
                {
                    wfModel.Curve.Add(new Point { X = dataPoint.X * 1e-6, Y = dataPoint.Y });
                }
            }

            try
            {
                // Shift is converted from microseconds to seconds; the factor is passed as is.
                // Only FileNotFoundException is caught here.
                _forward.Run(_resistivityModel, wfModel, _temMeasurement, (TimeShiftValue * 1e-6), FactorValue, selectedChannel);

                // Each run removes the previous response before adding a new one, so at most one
                // exists per plot type.
                var existingRhoA = PlotModel.Series.FirstOrDefault(x => ((Tag)x.Tag).ChannelsForwardResponse == PlotType);
                if (existingRhoA != null)
                {
                    PlotModel.Series.Remove(existingRhoA);
                }

                // Tagged with ChannelsForwardResponse so UpdateTimeAndFactor leaves it unchanged
                // when shift or factor change.
                var lineSeries = new LineSeries()
                {
                    Title = "Forward Response",
                    Color = OxyColors.Red,
                    MarkerType = MarkerType.Circle,
                    LineStyle = LineStyle.Dash,
                    Tag = new Tag
                    {
                        PlotType = PlotType,
                        ChannelsForwardResponse = PlotType
                    },
                    IsVisible = true
                };

                foreach (var dataPoint in _forward.ForwardCalculatedRhoA[selectedChannel])
                {
                    lineSeries.Points.Add(new OxyPlot.DataPoint(dataPoint.X, dataPoint.Y));
                }

                PlotModel.Series.Add(lineSeries);
                PlotModel.InvalidatePlot(true);

            }
            catch (System.IO.FileNotFoundException e)
            {
                await DialogCoordinator.Instance.ShowMessageAsync(this, "Failure in forward calculation", "Failure while running the forward calculation: " + e.Message);
            }


        }, p => true);

        /// <summary>
        /// Writes one CalibrationParameters entry per channel. Channel1–4 map to ChannelA1, A2, B1
        /// and B2, with shift in seconds and the matching model curve and type, then stores them.
        /// </summary>
        public ICommand SaveCalibration => new RelayCommand(p =>
        {
            var storeCal = new StoreCalibration();

            foreach (var plotType in _timeShiftValue.Keys)
            {
                switch (plotType)
                {
                    case PlotTypes.Channel1:
                        storeCal.Calibration.ChannelA1 = new CalibrationParameters()
                        {
                            Factor = _factorValue[plotType],
                            TimeShift = _timeShiftValue[plotType] * 1e-6,
                            WaveformCurve = GetWaveFormCurveFromSeries(Channel.Channel1),
                            WaveformType = GetWaveFormTypeFromSeries(Channel.Channel1)
                        };
                        break;
                    case PlotTypes.Channel2:
                        storeCal.Calibration.ChannelA2 = new CalibrationParameters()
                        {
                            Factor = _factorValue[plotType],
                            TimeShift = _timeShiftValue[plotType] * 1e-6,
                            WaveformCurve = GetWaveFormCurveFromSeries(Channel.Channel2),
                            WaveformType = GetWaveFormTypeFromSeries(Channel.Channel2)
                        };
                        break;
                    case PlotTypes.Channel3:
                        storeCal.Calibration.ChannelB1 = new CalibrationParameters()
                        {
                            Factor = _factorValue[plotType],
                            TimeShift = _timeShiftValue[plotType] * 1e-6,
                            WaveformCurve = GetWaveFormCurveFromSeries(Channel.Channel3),
                            WaveformType = GetWaveFormTypeFromSeries(Channel.Channel3)
                        };
                        break;
                    case PlotTypes.Channel4:
                        storeCal.Calibration.ChannelB2 = new CalibrationParameters()
                        {
                            Factor = _factorValue[plotType],
                            TimeShift = _timeShiftValue[plotType] * 1e-6,
                            WaveformCurve = GetWaveFormCurveFromSeries(Channel.Channel4),
                            WaveformType = GetWaveFormTypeFromSeries(Channel.Channel4)
                        };
                        break;
                    default:
                        continue;
                }
            }

            storeCal.Store();
        }, p => true);

        /// <summary>
        /// Flattens the points of every model series that selected chl into [x0·1e-6, y0, x1·1e-6,
        /// y1, …]. The list is empty when no model selected that channel.
        /// </summary>
        private List<double> GetWaveFormCurveFromSeries(Channel chl)
        {
            var vals = new List<double>();
            foreach (var series in PlotModel.Series)
            {
                var channels = ((Tag)series.Tag).Channels;
                if (channels is null)
                    continue;
                var type = ((Tag)series.Tag).PlotType;
                if (!(type == PlotTypes.HmWaveFormModel || type == PlotTypes.LmWaveFormModel))
                    continue;
                if (!channels.Where(x => x.Selected).Select(x => x.ChannelName).Contains(chl))
                    continue;
                var lineSeries = ((LineSeries)series);
                foreach (var dataPoint in lineSeries.Points)
                {
                    vals.Add(dataPoint.X * 1e-6);
                    vals.Add(dataPoint.Y);
                }
            }

            return vals;
        }

        /// <summary>
        /// Returns "LM" or "HM" for the first model series whose selected channels include chl, or
        /// "" if none does.
        /// </summary>
        private string GetWaveFormTypeFromSeries(Channel chl)
        {
            foreach (var series in PlotModel.Series)
            {
                var channels = ((Tag)series.Tag).Channels;
                if (channels is null)
                    continue;
                var type = ((Tag)series.Tag).PlotType;
                if (!(type == PlotTypes.HmWaveFormModel || type == PlotTypes.LmWaveFormModel))
                    continue;
                if (!channels.Where(x => x.Selected).Select(x => x.ChannelName).Contains(chl))
                    continue;
                return type == PlotTypes.LmWaveFormModel ? "LM" : type == PlotTypes.HmWaveFormModel ? "HM" : "";
            }

            return "";
        }
        #endregion
    }
}
