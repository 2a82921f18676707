/*
 * Holds the text, visibility and callbacks of a message dialog as bindable properties and tells a
 * view when to show or hide it. String setters turn null into an empty string. The secondary
 * message, cancel button and checkbox text setters also switch their matching visibility flags,
 * and each setter raises a change notification. Show stores the confirm and cancel actions and
 * raises ShowDialogCalled, and Hide raises HideDialogCalled. Both ignore calls that would not
 * change IsVisible, so a Hide must come between two Shows before new actions can be stored.
 */
using System;

using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.ViewModels;
using Nokia.Media.VideoClient.Common;

namespace Nokia.Media.VideoClient.Models
{
    /// <summary>
    /// A message dialog with optional secondary message, cancel button and checkbox.
    /// </summary>
    public class MessageDialogModel : ModelBase, IDialogControl
    {
        /// <summary>
        /// Names passed to NotifyPropertyChanged; each matches its property name, so bindings
        /// refresh the right property when a setter raises it.
        /// </summary>
        public const string TitleName = "Title";
        public const string PrimaryMessageName = "PrimaryMessage";
        public const string SecondaryMessageName = "SecondaryMessage";
        public const string SecondaryMessageVisibleName = "SecondaryMessageVisible";
        public const string ConfirmButtonTextName = "ConfirmButtonText";
        public const string CancelButtonTextName = "CancelButtonText";
        public const string CancelButtonVisibleName = "CancelButtonVisible";
        public const string CheckboxTextName = "CheckboxText";
        public const string CheckboxVisibleName = "CheckboxVisible";
        public const string CheckboxSelectedName = "CheckboxSelected";

        /// <summary>
        /// Set by Show and kept by Hide; this class does not invoke them itself.
        /// </summary>
        public Action ConfirmCommand { get; set; }
        public Action CancelCommand { get; set; }       

        public event ShowDialogEventHandler ShowDialogCalled;
        public event HideDialogEventHandler HideDialogCalled;

        /// <summary>
        /// Changes only through ShowDialog and Hide and raises no property change notification.
        /// </summary>
        public bool IsVisible { get; private set; }

        private string title;
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                // Null is stored as an empty string and notified every time, even when the value
                // is already empty; other values notify only when they differ. PrimaryMessage and
                // ConfirmButtonText follow the same rule.
                if (value == null)
                {
                    this.title = string.Empty;
                    this.NotifyPropertyChanged(TitleName);
                }
                else if (value != this.title)
                {
                    this.title = value;
                    this.NotifyPropertyChanged(TitleName);
                }
            }
        }

        private string primaryMessage;
        public string PrimaryMessage
        {
            get
            {
                return this.primaryMessage;
            }

            set
            {
                if (value == null)
                {
                    this.primaryMessage = string.Empty;
                    this.NotifyPropertyChanged(PrimaryMessageName);
                }
                else if (value != this.primaryMessage)
                {
                    this.primaryMessage = value;
                    this.NotifyPropertyChanged(PrimaryMessageName);
                }
            }

        }

        private string secondaryMessage;
        public string SecondaryMessage
        {
            get
            {
                return this.secondaryMessage;
            }

            set
            {
                // Null hides the secondary message, and a non-null value that differs from the
                // stored one shows it, even an empty string. Example: from the initial null field,
                // setting "" stores "" and makes it visible. Setting null and then "" leaves it
                // hidden, because "" equals the stored value.
                if (value == null) 
                {
                    this.secondaryMessage = string.Empty;
                    this.SecondaryMessageVisible = false;
                    this.NotifyPropertyChanged(SecondaryMessageName);
                }
                else if (value != this.secondaryMessage)
                {
                    this.secondaryMessage = value;
                    this.SecondaryMessageVisible = true;
                    this.NotifyPropertyChanged(SecondaryMessageName);
                }
            }

        }

        private bool secondaryMessageVisible;
        public bool SecondaryMessageVisible
        {
            get
            {
                return this.secondaryMessageVisible;
            }

            // Private, so visibility only follows SecondaryMessage; it notifies even when the
            // value is unchanged.
            private set
            {
                this.secondaryMessageVisible = value;
                this.NotifyPropertyChanged(SecondaryMessageVisibleName);
            }
        }

        private string confirmButtonText;
        public string ConfirmButtonText
        {
            get
            {
                return this.confirmButtonText;
            }

            set
            {
                if (value == null)
                {
                    this.confirmButtonText = string.Empty;
                    this.NotifyPropertyChanged(ConfirmButtonTextName);
                }
                else if (value != this.confirmButtonText)
                {
                    this.confirmButtonText = value;
                    this.NotifyPropertyChanged(ConfirmButtonTextName);
                }
            }
        }

        private string cancelButtonText;
        public string CancelButtonText
        {
            get
            {
                return this.cancelButtonText;
            }

            set
            {
                // Same pattern as SecondaryMessage: null hides the cancel button and a new
                // non-null text shows it.
                if (value == null)
                {
                    this.cancelButtonText = string.Empty;
                    this.CancelButtonVisible = false;
                    this.NotifyPropertyChanged(CancelButtonTextName);
                }
                else if (value != this.cancelButtonText)
                {
                    this.cancelButtonText = value;
                    this.CancelButtonVisible = true;
                    this.NotifyPropertyChanged(CancelButtonTextName);
                }
            }
        }

        private bool cancelButtonVisible;
        public bool CancelButtonVisible
        {
            get
            {
                return this.cancelButtonVisible;                
            }

            private set
            {
                this.cancelButtonVisible = value;
                this.NotifyPropertyChanged(CancelButtonVisibleName);
            }
        }

        private string checkboxText;
        public string CheckboxText
        {
            get
            {
                return this.checkboxText;
            }

            set
            {
                // Null hides the checkbox and a new non-null text shows it, mirroring the cancel
                // button.
                if (value == null)
                {
                    this.checkboxText = string.Empty;
                    this.CheckboxVisible = false;
                    this.NotifyPropertyChanged(CheckboxTextName);
                }
                else if (value != this.checkboxText)
                {
                    this.checkboxText = value;
                    this.CheckboxVisible = true;
                    this.NotifyPropertyChanged(CheckboxTextName);
                }
            }
        }

        private bool checkboxSelected = false;
        public bool CheckboxSelected
        {
            get
            {
                return this.checkboxSelected;
            }

            // Has no equality check, so assigning the current value still raises a notification.
            set
            {
                this.checkboxSelected = value;
                this.NotifyPropertyChanged(CheckboxSelectedName);
            }
        }

        private bool checkboxVisible = false;
        public bool CheckboxVisible
        {
            get
            {
                return this.checkboxVisible;
            }

            private set
            {
                this.checkboxVisible = value;
                this.NotifyPropertyChanged(CheckboxVisibleName);
            }
        }

        public void Show(Action confirmCommand, Action cancelCommand)
        {
            // Ignored while already shown, so the actions from the first Show stay in effect until
            // Hide runs.
            if (this.IsVisible)
            {
                return;
            }

            this.ConfirmCommand = confirmCommand;
            this.CancelCommand = cancelCommand;
            this.ShowDialog();
        }

        private void ShowDialog()
        {
            this.IsVisible = true;
            // With no handler attached yet the dialog is still marked visible.
            if (this.ShowDialogCalled != null)
            {
                this.ShowDialogCalled();
            }
        }

        public void Hide()
        {
            // Hiding an already hidden dialog does nothing and raises no event.
            if (this.IsVisible == false)
            {
                return;
            }

            // The actions stored by Show are kept after hiding.
            this.IsVisible = false;
            // Like ShowDialogCalled, raised only when a handler is attached.
            if (HideDialogCalled != null)
            {
                HideDialogCalled();
            }
        }
    }
}
