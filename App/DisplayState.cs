namespace App
{
    /// <summary>
    /// What the dashboard shows when it is opened (the intent's "state" extra).
    /// </summary>
    public enum DisplayState
    {
        /// <summary>
        /// The only value. LoginActivity passes it as an int under "state".
        /// </summary>
        Dashboard
    }
}
