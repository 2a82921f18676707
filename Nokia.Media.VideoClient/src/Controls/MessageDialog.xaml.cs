/*
 * Shows and hides a message dialog whose state lives in a MessageDialogModel created here and used
 * as the data context. The model's show and hide events start the matching animation, each first
 * stopping the opposite one. The control collapses only when the hide animation finishes. Cancel
 * and confirm taps run the model's optional command and then ask the model to hide.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.Resources.Localization;
using System.Windows.Threading;
using System.Windows.Controls;

namespace Nokia.Media.VideoClient.Controls
{
#pragma warning disable 0108
    public partial class MessageDialog : IMessageDialog
    {
        public MessageDialogModel DialogModel { get; set; }

        public MessageDialog()
        {
            InitializeComponent();

            DialogModel = new MessageDialogModel();
            DialogModel.ShowDialogCalled += OnShowDialogCalled;
            DialogModel.HideDialogCalled += OnHideDialogCalled;

            HideDialogAnimation.Completed += HideDialogAnimationCompleted;
            DataContext = DialogModel;
        }

        private void HideDialogAnimationCompleted(object sender, System.EventArgs e)
        {
            HideDialogAnimation.Stop();
            // Collapsing here rather than in OnHideDialogCalled lets the hide animation play while
            // the dialog is still visible.
            Visibility = Visibility.Collapsed;
        }

        void OnShowDialogCalled()
        {
            Visibility = Visibility.Visible;
            // Stopping a running hide animation keeps it from finishing and collapsing the dialog
            // that is being shown.
            HideDialogAnimation.Stop();
            ShowDialogAnimation.Begin();
        }

        void OnHideDialogCalled()
        {
            ShowDialogAnimation.Stop();
            HideDialogAnimation.Begin();
        }

        private void CancelTap(object sender, System.EventArgs e)
        {
            if (DialogModel.CancelCommand != null)
            {
                DialogModel.CancelCommand();
            }
            DialogModel.Hide();
        }

        private void ConfirmTap(object sender, System.EventArgs e)
        {
            if (DialogModel.ConfirmCommand != null)
            {
                DialogModel.ConfirmCommand();
            }
            DialogModel.Hide();
        }
    }
}
