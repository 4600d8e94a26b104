/*
 * Base view model raising PropertyChanged; called without a name, it uses the calling member's
 * name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MainUI.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Plain property that raises no change notification.
        /// </summary>
        public string Name { get; set; }
    }
}
