namespace Core.Http
{
    /// <summary>
    /// Gives the current <see cref="HttpSettings"/>.
    /// </summary>
    public interface IHttpSettingsProvider
    {
        HttpSettings GetHttpSettings();
    }
}
