namespace GoogleMobileAds.Api
{
    using System;

    /// <summary>
    /// Arguments for when an ad fails to load.
    /// </summary>
    public class AdErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string Message { get; set; }
    }
}
