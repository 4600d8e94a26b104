/*
 * Loads a measurement file and builds one OxyPlot model holding, per channel, stacked and raw
 * series in both apparent resistivity and dB/dt form. Each series carries a Tag, and HidePlots
 * shows only those whose channel is selected and whose scale and mode match AxisScale and
 * DataMode. HidePlots runs after the model is built, whenever the channel list changes, and from
 * the AxisScale and DataMode setters, and it recreates the axes each time. Commands pan, zoom,
 * toggle views and save numbered PNG screenshots in the file's folder. If construction fails,
 * CloseDown shows a message and ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using FilesLib;
using HelperLib;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MainUI.Models.Utils;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using LogarithmicAxis = OxyPlot.Axes.LogarithmicAxis;
using FileInfo = System.IO.FileInfo;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace MainUI.ViewModels
{
    public class PlotterViewModel : ViewModelBase
    {
        /// <summary>
        /// Loaded measurement; CreatePlotModelForPlotter reads every series from it.
        /// </summary>
        TemMeasurement _temMeasurement;
        /// <summary>
        /// Folder of the loaded usf file, used both to count existing screenshots and as the
        /// screenshot output folder.
        /// </summary>
        readonly String _projectPath;
        /// <summary>
        /// Starts at the number of matching screenshots already on disk and is pre-incremented per
        /// save, so with two existing files the next is numbered 3.
        /// </summary>
        private int _screenShots;

        #region Constructors

        /// <summary>
        /// Loads no data; PlotModel and Channels stay null.
        /// </summary>
        public PlotterViewModel()
        {
            PlotterMode = true;
            Name = "WalkTEM Plotter";
        }

        /// <summary>
        /// Pan step in screen units, applied to the drag end point in each Pan command.
        /// </summary>
        private const double PanSpeed = 5;
        /// <summary>
        /// Hex colour for each of the nine channels; a key absent here throws KeyNotFoundException
        /// during plot building.
        /// </summary>
        readonly Dictionary<Channel, string> _colorMap = new Dictionary<Channel, string>
          {
              {Channel.Channel1,      "#980000"},
              {Channel.Channel2,      "#00ffff"},
              {Channel.Channel3,    "#ff0000"},
              {Channel.Channel4,      "#ff00ff"},
              {Channel.Channel5,      "#ff9900"},
              {Channel.Channel6,   "#0000ff"},
              {Channel.Channel7,    "#9900ff"},
              {Channel.Channel8,    "#ffff00"},
              {Channel.Channel9,    "#93c47d"}
          };

        DateTime _recordingTime;
        public DateTime RecordingTime { get => _recordingTime; set { _recordingTime = value; OnPropertyChanged("RecordingTime"); } }

 
        string _importer;
        public string Importer { get => _importer; set { _importer = value; OnPropertyChanged("Importer"); } }

        string _soundingName;
        public string SoundingName { get => _soundingName; set { _soundingName = value; OnPropertyChanged("SoundingName"); } }


        string _version;
        public string Version { get => _version; set { _version = value; OnPropertyChanged("Version"); } }

        double _firstGate;
        public double FirstGate { get => _firstGate; set { _firstGate = value; OnPropertyChanged("FirstGate"); } }

        double _lastGate;
        public double LastGate { get => _lastGate; set { _lastGate = value; OnPropertyChanged("LastGate"); } }

        int _dataPointsInUse;
        public int DataPointsInUse { get => _dataPointsInUse; set { _dataPointsInUse = value; OnPropertyChanged("DataPointsInUse"); } }

        double _latitude;
        public double Latitude { get => _latitude; set { _latitude = value; OnPropertyChanged("Latitude"); } }

        double _longitude;
        public double Longitude { get => _longitude; set { _longitude = value; OnPropertyChanged("Longitude"); } }

        double _elevation;
        public double Elevation { get => _elevation; set { _elevation = value; OnPropertyChanged("Elevation"); } }

        bool _plotterMode;
        public bool PlotterMode { get => _plotterMode; set { _plotterMode = value; OnPropertyChanged("PlotterMode"); } }

        PlotModel _plotModel;
        public PlotModel PlotModel { get => _plotModel; set { _plotModel = value; OnPropertyChanged("PlotModel"); } }

        BindingList<ChannelSelect> _channels;
        public BindingList<ChannelSelect> Channels { get => _channels; set { _channels = value; OnPropertyChanged("Channels"); } }


        AxisScale _axisScale = AxisScale.DbDt;
        /// <summary>
        /// The setter reruns HidePlots before notifying, so changing the scale swaps the visible
        /// series and rebuilds the axes at once.
        /// </summary>
        public AxisScale AxisScale { get => _axisScale; set { _axisScale = value; HidePlots(Channels); OnPropertyChanged("AxisScale"); } }

        DataMode _dataMode = DataMode.Stacked;
        /// <summary>
        /// Like AxisScale, a new mode reruns HidePlots so only series tagged with the new mode stay
        /// visible.
        /// </summary>
        public DataMode DataMode { get => _dataMode; set { _dataMode = value; HidePlots(Channels); OnPropertyChanged("DataMode"); } }


        bool _dataLoaded;
        public bool DataLoaded { get => _dataLoaded; set { _dataLoaded = value; OnPropertyChanged("DataLoaded"); } }


        /// <summary>
        /// usfFileInfo must be non-null, since it is dereferenced before the try. Any failure while
        /// loading or counting screenshots is caught and turned into CloseDown.
        /// </summary>
        public PlotterViewModel(FileInfo usfFileInfo)
        {           
            PlotterMode = true;
            Name = "WalkTEM Plotter";
            _projectPath = usfFileInfo.DirectoryName;

            try
            {
                InitPlotterMode(usfFileInfo);
                // Runs after InitPlotterMode because the file pattern needs SoundingName, which
                // that method sets.
                _screenShots = ScreenShotCount(_projectPath, SoundingName);
            }
            catch
            {
                if (CloseDown.CanExecute(null)) CloseDown.Execute(null);
            }
        }

        /// <summary>
        /// Counts files in the folder named as the sounding name, an underscore, digits and ".png",
        /// ignoring case. Regex.Escape keeps regex characters in the name literal. For name "A -
        /// 1", "A - 1_2.png" counts but "A - 1.png" does not, and because \d* allows zero digits "A
        /// - 1_.png" counts too.
        /// </summary>
        int ScreenShotCount(string path, string fileName) {
            DirectoryInfo d = new DirectoryInfo(path);
            var pattern = "^" + Regex.Escape(fileName);
            pattern += "(_\\d*)\\.png$";
            var rx = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            return d.GetFiles().Count(x => rx.IsMatch(x.Name));
        }

        /// <summary>
        /// Order matters: data must load before the model is built, and PlotModel must exist before
        /// LegendTitle is set. Exceptions are rethrown to the constructor's catch.
        /// </summary>
        void InitPlotterMode(FileInfo usfFileInfo)
        {
            try
            {
                _temMeasurement = new TemMeasurement();
                _temMeasurement.LoadData(usfFileInfo.FullName);
                    // CreatePlotModelForPlotter either returns true or throws, so on success the
                    // first visibility pass always runs.
                    if (CreatePlotModelForPlotter()) { HidePlots(Channels); }

                    SoundingName = _temMeasurement.Profile + " - " + _temMeasurement.SoundingNumber;
                    var ver = Assembly.GetExecutingAssembly().GetName().Version;
                    PlotModel.LegendTitle = $"V{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}\n" + SoundingName;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sets each series visible only when its channel is selected and its Tag's DataMode and
        /// AxisScale both equal the current ones. With DbDt and Stacked, only the stacked dB/dt
        /// line and error series of selected channels show. Every series must carry a Tag, or the
        /// cast throws. Being async void, it reports errors in a dialog rather than to the caller.
        /// </summary>
        async void HidePlots(BindingList<ChannelSelect> selectedChannels) {
            try {
                
                foreach (var s in PlotModel.Series) {
                    var tag = (Tag)s.Tag;
                    s.IsVisible = selectedChannels.Any(c => c.IsSelected && c.Channel == tag.PlotType) &&
                                    tag.DataMode == DataMode && AxisScale == tag.AxisScale;
                }
                // Axes are rebuilt on every visibility change, then reset so they fit the newly
                // visible data.
                SetupAxis(AxisScale);

                PlotModel.ResetAllAxes();
                PlotModel.InvalidatePlot(true);
            }
            catch (Exception ex) {
                await DialogCoordinator.Instance.ShowMessageAsync(this, "Failure reading data", $"Failure while reading data: {ex.Message}",
                    MessageDialogStyle.Affirmative);
            }
        }

        /// <summary>
        /// Replaces all axes with two logarithmic ones. The vertical axis keeps the library's
        /// default position, which PanUp and PanDown look up as AxisPosition.Left, and its title
        /// follows the scale. The bottom axis, used by PanLeft and PanRight, holds time.
        /// </summary>
        void SetupAxis(AxisScale axisScale) {
            PlotModel.Axes.Clear();
            LogarithmicAxis verticalAxis = new LogarithmicAxis {
                UseSuperExponentialFormat = true,
                Title = axisScale == AxisScale.Standard ? "apparent resistivity" : "dB / dt",
                MajorGridlineStyle = LineStyle.Solid,


            };

            LogarithmicAxis horizontalAxis = new LogarithmicAxis {
                UseSuperExponentialFormat = true,
                Position = AxisPosition.Bottom,
                Title = "Time [s]",
                MajorGridlineStyle = LineStyle.Solid
            };

            PlotModel.Axes.Add(verticalAxis);
            PlotModel.Axes.Add(horizontalAxis);
        }

        /// <summary>
        /// Walks StackedRhoA keyed by channel and indexes StackedVolt, RhoAStd, VoltStd,
        /// UnstackedRhoA and UnstackedVolt by the same key, so each must hold every such key. Each
        /// channel key is cast to PlotTypes by its underlying value. It returns true or throws and
        /// never returns false.
        /// </summary>
        bool CreatePlotModelForPlotter() {
            bool result = false;
            try {

                PlotModel m = new PlotModel();
                List<ChannelSelect> channels = new List<ChannelSelect>();

                foreach (var stackedRhoA in _temMeasurement.StackedRhoA) {

                    // Label thresholds: frequency below 100 gives "HM", otherwise "LM", and coil
                    // size below 100 gives "RC-5", otherwise "RC-200". A frequency of 50 with coil
                    // size 200 gives "HM - RC-200".
                    var frequencyType = stackedRhoA.Value.Frequency < 100 ? "HM" : "LM";
                    var coilType = stackedRhoA.Value.CoilSize < 100 ? "RC-5" : "RC-200";
                    var noise = stackedRhoA.Value.IsNoise;

                    // Noise channels get no stacked or error series, only the raw ones below.
                    if (!stackedRhoA.Value.IsNoise) {
                        // STACKED LINE SERIES
                        LineSeries ls1 = CreateLineSeries($"{frequencyType} - {coilType} : Stacked",
                            new Tag() {PlotType = (PlotTypes)stackedRhoA.Key, AxisScale = AxisScale.Standard, DataMode = DataMode.Stacked},
                            _temMeasurement.StackedRhoA[stackedRhoA.Key].Data, DataMode.Stacked, 1.25, LineStyle.Solid,
                            OxyPlot.MarkerType.Circle, _colorMap[stackedRhoA.Key]);

                        // Same styling as ls1 but fed from stacked voltage and tagged DbDt, so the
                        // two swap when the axis scale toggles.
                        LineSeries ls2 = CreateLineSeries($"{frequencyType} - {coilType} : Stacked",
                            new Tag() {PlotType = (PlotTypes)stackedRhoA.Key, AxisScale = AxisScale.DbDt, DataMode = DataMode.Stacked},
                            _temMeasurement.StackedVolt[stackedRhoA.Key].Data, DataMode.Stacked, 1.25, LineStyle.Solid,
                            OxyPlot.MarkerType.Circle, _colorMap[stackedRhoA.Key]);

                        m.Series.Add(ls1);
                        m.Series.Add(ls2);

                        // STACKED ERROR SERIES

                        ScatterErrorSeries ses1 = CreateScatterErrorSeries("",
                            new Tag() {PlotType = (PlotTypes)stackedRhoA.Key, DataMode = DataMode.Stacked, AxisScale = AxisScale.Standard},
                            _temMeasurement.StackedRhoA[stackedRhoA.Key].Data, _temMeasurement.RhoAStd[stackedRhoA.Key], _colorMap[stackedRhoA.Key]);
                        // Error bars use the voltage standard deviation and the DbDt tag to pair
                        // with ls2.
                        ScatterErrorSeries ses2 = CreateScatterErrorSeries("",
                            new Tag() {PlotType = (PlotTypes)stackedRhoA.Key, DataMode = DataMode.Stacked, AxisScale = AxisScale.DbDt},
                            _temMeasurement.StackedVolt[stackedRhoA.Key].Data, _temMeasurement.VoltStd[stackedRhoA.Key], _colorMap[stackedRhoA.Key]);

                        m.Series.Add(ses1);
                        m.Series.Add(ses2);
                    }

                    // UNSTACKEDRHOA
                    for (int i = 0; i < _temMeasurement.UnstackedRhoA[stackedRhoA.Key].Count; i++) {

                        var name = "";
                        // Only the first raw series of a channel gets a title, e.g. "HM - RC-5 :
                        // 0-12" for 12 records; the rest get an empty one.
                        if (i == 0) name = $"{frequencyType} - {coilType} : {i}-{_temMeasurement.UnstackedRhoA[stackedRhoA.Key].Count}";

                        // Noise channels draw their raw series in a fixed grey instead of the
                        // channel colour.
                        var color = !stackedRhoA.Value.IsNoise ? _colorMap[stackedRhoA.Key] : "#C7BABA";
                        LineSeries usLs1 = CreateLineSeries(name, new Tag() { PlotType = (PlotTypes)stackedRhoA.Key, DataMode = DataMode.Raw, AxisScale = AxisScale.Standard }, _temMeasurement.UnstackedRhoA[stackedRhoA.Key][i].Data, DataMode.Raw, 0.75, LineStyle.Solid, OxyPlot.MarkerType.None, color);
                        LineSeries usLs2 = CreateLineSeries(name, new Tag() { PlotType = (PlotTypes)stackedRhoA.Key, DataMode = DataMode.Raw, AxisScale = AxisScale.DbDt }, _temMeasurement.UnstackedVolt[stackedRhoA.Key][i].Data, DataMode.Raw, 0.75, LineStyle.Solid, OxyPlot.MarkerType.None, color);

            
                        m.Series.Add(usLs1);
                        m.Series.Add(usLs2);
                    }

                    // Noise channels get an "(N)" suffix in the channel list label.
                    var channelName = !noise ? $"{frequencyType} - {coilType}" : $"{frequencyType} - {coilType} (N)";
                    channels.Add(new ChannelSelect((PlotTypes)stackedRhoA.Key, channelName));
                    
                    // Set inside the loop, so DataLoaded stays false when StackedRhoA is empty.
                    DataLoaded = true;
                }

                // The model is published only after all series are built, so bindings see it
                // complete.
                PlotModel = m;
                Channels = new BindingList<ChannelSelect>(channels);
                // BindingList raises ListChanged when an item raises PropertyChanged, so toggling
                // a ChannelSelect's IsSelected refreshes visibility. The handler is attached after
                // the list is built, so the entries' initial IsSelected = true does not trigger
                // it.
                Channels.ListChanged += ((object sender, ListChangedEventArgs args) => {
                    HidePlots(Channels);
                });
                result = true;
            }
            catch
            {
                throw;
            }

            return result;
        }
        
        /// <summary>
        /// Each point takes X and Y from data, zero X error and std's Y as Y error. std is indexed
        /// with data's index, so it must be at least as long. A pair is skipped when either Y is
        /// NaN. IsVisible is not set here, so these series rely on HidePlots after the build to be
        /// hidden.
        /// </summary>
        ScatterErrorSeries CreateScatterErrorSeries(string title, Tag tag, IList<Point> data, IList<Point> std, string hexColor = "#000000") {
            ScatterErrorSeries scatterError = new ScatterErrorSeries {
                Title = title,
                ErrorBarColor = OxyColor.Parse(hexColor),
                TextColor = OxyColor.Parse(hexColor),
                Tag = tag,
                MarkerType = OxyPlot.MarkerType.None
            };

            for (int i = 0; i < data.Count; i++)
            {
                if (double.IsNaN(data[i].Y)  || double.IsNaN(std[i].Y)) continue;
                scatterError.Points.Add(new ScatterErrorPoint(data[i].X, data[i].Y, 0.0, std[i].Y));
            }

            return scatterError;

        }

        /// <summary>
        /// Series start hidden and stay so until HidePlots matches their Tag. Points whose Y is
        /// zero, NaN, infinite or subnormal are dropped, since double.IsNormal rejects them, and a
        /// zero could not be placed on the logarithmic axis.
        /// </summary>
        LineSeries CreateLineSeries(string title, Tag tag, IList<Point> data, DataMode dataMode, double lineThickness = 1, LineStyle lineStyle = LineStyle.Automatic, OxyPlot.MarkerType markerType = OxyPlot.MarkerType.None, string hexColor = "#000000") {
            var ls = new LineSeries {
                Title = title,
                Selectable = false,
                Color = OxyColor.Parse(hexColor),
                StrokeThickness = lineThickness,
                LineStyle = lineStyle,
                MarkerType = markerType,
                Tag = tag,
                IsVisible = false,
                InterpolationAlgorithm = InterpolationAlgorithms.UniformCatmullRomSpline
            };

            foreach (var d in data) {
                if (double.IsNormal(d.Y))
                    ls.Points.Add(new DataPoint(d.X, d.Y));
            }

            return ls;
        }
        #endregion

        #region Commands

        /// <summary>
        /// Flips between Standard and DbDt; the AxisScale setter does the redraw. Each command
        /// getter returns a new RelayCommand instance.
        /// </summary>
        public ICommand ToggleAxisCommand => new RelayCommand(
            p => {
                try {
                    AxisScale = AxisScale == AxisScale.Standard ? AxisScale.DbDt : AxisScale.Standard;
                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// Restores the default axis ranges for the current data.
        /// </summary>
        public ICommand ResetAxisCommand => new RelayCommand(
            p => {
                try {
                    PlotModel.ResetAllAxes();
                    PlotModel.InvalidatePlot(true);
                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// Drags the bottom axis from its screen maximum to a point PanSpeed lower in screen X. If
        /// no bottom axis exists, First throws and the error is ignored.
        /// </summary>
        public ICommand PanLeft => new RelayCommand(
            p => {
                try {
                    Axis xaxis = PlotModel.Axes.First(x => x.Position == AxisPosition.Bottom);
                    xaxis.Pan(xaxis.ScreenMax, new ScreenPoint(xaxis.ScreenMax.X - PanSpeed, xaxis.ScreenMax.Y));
                    PlotModel.InvalidatePlot(true);
                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// Mirror of PanLeft, with the drag end point PanSpeed higher in screen X.
        /// </summary>
        public ICommand PanRight => new RelayCommand(
            p => {
                try {
                    Axis xaxis = PlotModel.Axes.First(x => x.Position == AxisPosition.Bottom);
                    xaxis.Pan(xaxis.ScreenMax, new ScreenPoint(xaxis.ScreenMax.X + PanSpeed, xaxis.ScreenMax.Y));
                    PlotModel.InvalidatePlot(true);
                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// Drags the left axis by PanSpeed toward lower screen Y; errors, including a missing left
        /// axis, are ignored.
        /// </summary>
        public ICommand PanUp => new RelayCommand(
            p => {
                try {
                    Axis yaxis = PlotModel.Axes.First(x => x.Position == AxisPosition.Left);
                    yaxis.Pan(yaxis.ScreenMax, new ScreenPoint(yaxis.ScreenMax.X, yaxis.ScreenMax.Y - PanSpeed));
                    PlotModel.InvalidatePlot(true);
                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// Mirror of PanUp, with the drag end point PanSpeed higher in screen Y.
        /// </summary>
        public ICommand PanDown => new RelayCommand(
            p => {
                try {
                    Axis yaxis = PlotModel.Axes.First(x => x.Position == AxisPosition.Left);
                    yaxis.Pan(yaxis.ScreenMax, new ScreenPoint(yaxis.ScreenMax.X, yaxis.ScreenMax.Y + PanSpeed));
                    PlotModel.InvalidatePlot(true);
                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// A factor above 1 zooms in on all axes, here by 1.25.
        /// </summary>
        public ICommand ZoomIn => new RelayCommand(
            p => {
                try {
                    PlotModel.ZoomAllAxes(1.25);
                    PlotModel.InvalidatePlot(true);
                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// A factor below 1 zooms out, here 0.75.
        /// </summary>
        public ICommand ZoomOut => new RelayCommand(
            p => {
                try {
                    PlotModel.ZoomAllAxes(0.75);
                    PlotModel.InvalidatePlot(true);
                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// arg must be a PlotTypes value. Flipping IsSelected raises PropertyChanged, which the
        /// channel list's ListChanged handler turns into HidePlots. An argument with no matching
        /// channel throws inside First and is ignored.
        /// </summary>
        public ICommand ToggleChannelCommand => new RelayCommand(
            arg => {
                try {
                    var channel = Channels.First(c => c.Channel == (PlotTypes) arg);
                    channel.IsSelected = !channel.IsSelected;

                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// Toggles stacked and raw; the DataMode setter reruns HidePlots.
        /// </summary>
        public ICommand TogglePresentationModeCommand => new RelayCommand(
            p => {
                try {
                    DataMode = DataMode == DataMode.Stacked ? DataMode.Raw : DataMode.Stacked;
                }
                catch {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// Waits one second, shows a message with an "Esc" button, and after it is dismissed ends
        /// the whole process with exit code 0.
        /// </summary>
        public ICommand CloseDown => new RelayCommand(
            async p => {
                try {
                    var dialogCoordinator = DialogCoordinator.Instance;
                    await Task.Delay(1000);
                    await dialogCoordinator.ShowMessageAsync(this, "Failure reading data",
                        "Please check that a valid usf file is available. Press Esc to return to WalkTEM",
                        MessageDialogStyle.Affirmative, new MetroDialogSettings { AffirmativeButtonText = "Esc" });

                    Environment.Exit(0);
                }
                catch (Exception) {
                    // ignored
                }
            }
            , p => true
        );

        /// <summary>
        /// Writes "{SoundingName}_{n}.png" to the project folder at 800×600, 96 DPI, on white. The
        /// counter is incremented before writing, so a failed save still uses up that number. It
        /// then flashes the plot background orange for 100 ms as visible feedback.
        /// </summary>
        public ICommand TakeScreenShot => new RelayCommand(
            async p => {
                try {
                    var writePath = Path.Combine(_projectPath, string.Format("{0}_{1}.png", SoundingName, ++_screenShots));
                    OxyPlot.Wpf.PngExporter.Export(PlotModel, writePath, 800, 600, OxyColors.White, 96);

                    PlotModel.Background = OxyColor.Parse("#e25303");
                    PlotModel.InvalidatePlot(true);
                    await Task.Delay(100);
                    PlotModel.Background = OxyColors.Undefined;
                    PlotModel.InvalidatePlot(true);
                }
                catch (Exception ex) {
                    await DialogCoordinator.Instance.ShowMessageAsync(this, "Failure taking screenshot", $"Failure while saving the screenshot: {ex.Message}",
                        MessageDialogStyle.Affirmative);
                }
            }
            , p => true
        );
        #endregion
    }
}
