/*
 * Event data class holding only a settable error message, created empty through its public
 * parameterless constructor.
 */
namespace GoogleMobileAds.Api {
    using System;

    /// <summary>
    /// Describes the cause of a load or show error.
    /// </summary>
    public class AdFailedToLoadEventArgs : System.EventArgs
    {
        public AdFailedToLoadEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string Message { get; set; }
    }
}
