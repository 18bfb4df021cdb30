using System.Text;

namespace Core.Http
{
    /// <summary>
    /// Http helpers.
    /// </summary>
    public static class HttpUtil
    {
        /// <summary>
        /// The request body as UTF-8 bytes. A null query gives an empty body.
        /// </summary>
        public static byte[] GetRequestBytes(string query) => query == null ? new byte[0] : Encoding.UTF8.GetBytes(query);
    }
}
