/*
 * Holds one mediation adapter's initialization result (its state, description and latency), set
 * once by the internal constructor.
 */
namespace GoogleMobileAds.Api
{
    /// <summary>
    /// An object that represents the status of a mediation adapter's initialization.
    /// </summary>
    public class AdapterStatus
    {
        /// <summary>
        /// Only code in the same assembly can create one, and the setters are private, so the
        /// values never change after construction.
        /// </summary>
        internal AdapterStatus(AdapterState state, string description, int latency)
        {
            InitializationState = state;
            Description = description;
            Latency = latency;
        }

        /// <summary>
        /// Get the adapter's initialization state.
        /// </summary>
        public AdapterState InitializationState { get; private set; }

        /// <summary>
        /// Gets a description of the adapter's initialization status.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the latency of the adapter's initialization in milliseconds.
        /// </summary>
        public int Latency { get; private set; }
    }
}
