namespace Core.Http
{
    /// <summary>
    /// Where a non GET request is placed.
    /// </summary>
    public enum RequestPlacement
    {
        /// <summary>
        /// Form body.
        /// </summary>
        WebForms,
        /// <summary>
        /// Uri query string.
        /// </summary>
        QueryString
    }
}
