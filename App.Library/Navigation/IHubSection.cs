namespace App.Navigation
{
    /// <summary>
    /// Represents header and content sections in the HubView
    /// </summary>
    public interface IHubSection
    {
        bool HasHeader { get; }

        string HeaderText { get; }

        /// <summary>
        /// Settable, unlike the header members, so callers can change it.
        /// </summary>
        bool IsManipulationEnabled { get; set; }
    }
}
