/*
 * Holds default player tuning values: the tap and hold increment and decrement amounts, how long
 * the player controls stay shown, and how often they update. CommonSettings creates one and
 * exposes it through a property with a private setter.
 */
namespace Nokia.Media.VideoClient.Common
{
    using System;

    public class PlayerSettings
    {
        #region Constructors
        public PlayerSettings()
        {
            this.TapIncrement = 29;
            this.HoldIncrement = 3;
            this.TapDecrement = 7;
            this.HoldDecrement = 3;
            // Three seconds.
            this.PlayerControlsShownTimeout = new TimeSpan(0, 0, 3);
            this.PlayerControlUpdateIntervalInMilliseconds = 100;
        }
        #endregion
        #region Properties & Fields
        public int TapIncrement { get; set; }

        public int HoldIncrement { get; set; }

        public int TapDecrement { get; set; }

        public int HoldDecrement { get; set; }

        public TimeSpan PlayerControlsShownTimeout { get; set; }

        public int PlayerControlUpdateIntervalInMilliseconds { get; set; }

        #endregion
    }
}
