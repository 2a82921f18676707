using System;

namespace Nokia.Media.VideoClient.Common
{
    /// <summary>
    /// A delegate raised when a dialog is hidden
    /// </summary>
    public delegate void HideDialogEventHandler();

    /// <summary>
    /// A delegate raised when a dialog is shown
    /// </summary>
    public delegate void ShowDialogEventHandler();

    /// <summary>
    /// an interface defining a standard dialog control
    /// </summary>
    public interface IDialogControl
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        string PrimaryMessage { get; set; }
        
        /// <summary>
        /// Gets or sets an additional message.
        /// </summary>
        string SecondaryMessage { get; set; }

        /// <summary>
        /// Gets or sets the text for an optional checkbox.
        /// </summary>
        string CheckboxText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the initial state of the optional checkbox.
        /// </summary>
        bool CheckboxSelected { get; set; }

        /// <summary>
        /// Gets or sets the text of an optional button to indicate agreement.
        /// </summary>
        string ConfirmButtonText { get; set; }

        /// <summary>
        /// Gets or sets the text of an optional button to indicate denial.
        /// </summary>
        string CancelButtonText { get; set; }

        /// <summary>
        /// Causes the dialog to appear.
        /// </summary>
        /// <param name="confirmCallback">An action to take when the user confirms the message [Yes]</param>
        /// <param name="cancelCallback">An action to take when the user cancels the message [No]</param>
        void Show(Action confirmCallback, Action cancelCallback);

        /// <summary>
        /// Causes the dialog to disappear.
        /// </summary>
        void Hide();
    }
}
