using System.ComponentModel;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// Base class for MVVM models.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property on this object changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises an event that indicates that a property has changed.
        /// </summary>
        /// <param name="propertyName">
        /// Name of property that changed.
        /// </param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Copies the handler first so a subscriber removed between the null check and the call
            // cannot cause a null call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
