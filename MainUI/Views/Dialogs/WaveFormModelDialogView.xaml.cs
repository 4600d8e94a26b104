/*
 * MahApps dialog whose view model is handed a callback that closes this dialog.
 */
using MahApps.Metro.Controls.Dialogs;
using MainUI.ViewModels;

namespace MainUI.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for WaveFormModelDialogView.xaml
    /// </summary>    
    public partial class WaveFormModelDialogView : CustomDialog
    {
        public WaveFormModelDialogView(object context)
        {
            this.InitializeComponent();

            // The context must be the same object the dialog was shown for, because it is used to
            // find and hide this dialog.
            this.DataContext = new WaveFormModelViewModel(async instance =>
            {
                await DialogCoordinator.Instance.HideMetroDialogAsync(context, this);
                return;
            });
        }
    }
}
