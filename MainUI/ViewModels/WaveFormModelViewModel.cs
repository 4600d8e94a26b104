/*
 * Dialog view model whose closing can be awaited. CloseCommand runs the supplied close handler and
 * then completes AwaitCloseTask, while butOK and butCancel set Cancel first, so code awaiting the
 * task can read the user's choice afterwards. Assigning TemMeasurement rebuilds Channels with the
 * frequency and turn-on time of the first four channels, taken from stacked voltage data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FilesLib;
using HelperLib;
using MahApps.Metro.Controls.Dialogs;
using MainUI.Models;
using MainUI.Models.Utils;
using Models = MainUI.Models;

namespace MainUI.ViewModels
{
    public class WaveFormModelViewModel : ViewModelBase
    {
        /// <summary>
        /// Completes at most once; a second SetResult throws InvalidOperationException, so
        /// CloseCommand can succeed only once per instance.
        /// </summary>
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        List<Models.Channel> _channels;
        TemMeasurement _temMeasurement;

        public Task AwaitCloseTask => _tcs.Task;

        public ICommand CloseCommand { get; set; }
        public string WaveForm { get; set; }
        public List<Models.Channel> Channels { get => _channels; set { _channels = value; OnPropertyChanged("Channels"); } }
        public bool Cancel { get; set; }
        /// <summary>
        /// Requires StackedVolt entries for Channel1 to Channel4; a missing key or a null
        /// measurement throws. The rebuilt list is assigned through Channels so bound views get
        /// notified.
        /// </summary>
        public TemMeasurement TemMeasurement { get => _temMeasurement; set { _temMeasurement = value;
                Channels = new List<Models.Channel>() {
                    new Models.Channel() { ChannelName = FilesLib.Channel.Channel1, Frequency = _temMeasurement.StackedVolt[FilesLib.Channel.Channel1].Frequency, OnTime = _temMeasurement.StackedVolt[FilesLib.Channel.Channel1].TxTurnOnTime },
                    new Models.Channel() { ChannelName = FilesLib.Channel.Channel2, Frequency = _temMeasurement.StackedVolt[FilesLib.Channel.Channel2].Frequency, OnTime = _temMeasurement.StackedVolt[FilesLib.Channel.Channel2].TxTurnOnTime },
                    new Models.Channel() { ChannelName = FilesLib.Channel.Channel3, Frequency = _temMeasurement.StackedVolt[FilesLib.Channel.Channel3].Frequency, OnTime = _temMeasurement.StackedVolt[FilesLib.Channel.Channel3].TxTurnOnTime },
                    new Models.Channel() { ChannelName = FilesLib.Channel.Channel4, Frequency = _temMeasurement.StackedVolt[FilesLib.Channel.Channel4].Frequency, OnTime = _temMeasurement.StackedVolt[FilesLib.Channel.Channel4].TxTurnOnTime }
                };

            } }

        /// <summary>
        /// The close handler runs before the task completes, so its work is done before awaiting
        /// code resumes.
        /// </summary>
        public WaveFormModelViewModel(Action<WaveFormModelViewModel> closeHandler) {
            Cancel = false;
            CloseCommand = new RelayCommand(p => {
                closeHandler(this);
                _tcs.SetResult(true);
            }
            , p => true
            );
        }

        /// <summary>
        /// Cancel is set before closing so the handler and awaiting code see it.
        /// </summary>
        public void butCancel() {
            Cancel = true;
            CloseCommand.Execute(this);
        }

        public void butOK() {
            Cancel = false;
            CloseCommand.Execute(this);
        }
    }
}
