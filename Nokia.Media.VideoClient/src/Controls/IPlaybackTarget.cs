using System;
using System.Windows;

namespace Nokia.Media.VideoClient.Controls
{
    /// <summary>
    /// Represents the interface to the a playback target.
    /// </summary>
    public interface IPlaybackTarget
    {
        /// <summary>
        /// Gets or sets the current position.
        /// </summary>
        TimeSpan CurrentPosition { get; set; }

        /// <summary>
        /// Gets the total duration.
        /// </summary>
        Duration TotalDuration { get; }

        /// <summary>
        /// Gets a value indicating whether the playback target is capable of seeking.
        /// </summary>
        bool CanSeek { get; }

        /// <summary>
        /// Sets a value indicating whether the target is playing the content. Setting
        /// this to false effectively pauses the target.
        /// </summary>
        bool IsPlaying { set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last seek operation has completed.
        /// </summary>
        bool SeekCompleted { get; set; }

        /// <summary>
        /// Gets or sets the next position to which the target will seek.
        /// </summary>
        double NextPosition { get; set; }
    }
}
