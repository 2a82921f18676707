/*
 * Shows messages through the single dialog model of an injected IMessageDialog by overwriting its
 * texts and then calling Show with the callbacks. ShowError gives a one-button error box with no
 * cancel action; ShowDialog adds a cancel button and an optional checkbox. When no MessageDialog
 * has been assigned, both methods only write a log line and the callbacks are never called.
 */
namespace Nokia.Media.VideoClient.Common
{
    using System;

    public class DialogService
    {
        /// <summary>
        /// Must be set before any dialog can appear; while it is null every Show call just logs.
        /// </summary>
        public IMessageDialog MessageDialog { get; set; }

        /// <summary>
        /// Cancel and checkbox texts are nulled so texts left by an earlier ShowDialog do not
        /// appear, and no cancel callback is passed to Show.
        /// </summary>
        public virtual void ShowError(
            string title, 
            string firstMessageParagraph, 
            string secondMessageParagraph, 
            string buttonText, 
            Action confirmCallback)
        {
            if (this.MessageDialog != null)
            {
                this.MessageDialog.DialogModel.Title = title;
                this.MessageDialog.DialogModel.PrimaryMessage = firstMessageParagraph;
                this.MessageDialog.DialogModel.SecondaryMessage = secondMessageParagraph;
                this.MessageDialog.DialogModel.ConfirmButtonText = buttonText;
                this.MessageDialog.DialogModel.CancelButtonText = null;
                this.MessageDialog.DialogModel.CheckboxText = null;
                this.MessageDialog.DialogModel.Show(confirmCallback, null);
            }
            else
            {
                Logger.WriteToLogger("Dialogservice -> MessageDialog null, unable to show the dialog");
            }
        }

        /// <summary>
        /// The checkbox is optional: by default its text is null and it starts unchecked.
        /// </summary>
        public virtual void ShowDialog(
            string title, 
            string firstMessageParagraph, 
            string secondMessageParagraph, 
            string confirmButtonText, 
            string cancelButtonText, 
            Action confirmCallback, 
            Action cancelCallback,
            string checkboxText = null,
            bool checkboxSelected = false)
        {
            if (this.MessageDialog != null)
            {
                this.MessageDialog.DialogModel.Title = title;
                this.MessageDialog.DialogModel.PrimaryMessage = firstMessageParagraph;
                this.MessageDialog.DialogModel.SecondaryMessage = secondMessageParagraph;
                this.MessageDialog.DialogModel.ConfirmButtonText = confirmButtonText;
                this.MessageDialog.DialogModel.CancelButtonText = cancelButtonText;
                this.MessageDialog.DialogModel.CheckboxText = checkboxText;
                this.MessageDialog.DialogModel.CheckboxSelected = checkboxSelected;
                this.MessageDialog.DialogModel.Show(confirmCallback, cancelCallback);

            }
            else
            {
                Logger.WriteToLogger("Dialogservice -> MessageDialog null, unable to show the dialog");
            }
        }
    }
}
