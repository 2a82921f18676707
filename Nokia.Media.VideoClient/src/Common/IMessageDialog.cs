using Nokia.Media.VideoClient.Models;

namespace Nokia.Media.VideoClient.Common
{
    /// <summary>
    /// an interface for a dialog control is that shows a message and choices for the user
    /// </summary>
    public interface IMessageDialog
    {
        /// <summary>
        /// Gets or sets the model that defines the dialog.
        /// </summary>
        MessageDialogModel DialogModel { get; set; }
	}
}
