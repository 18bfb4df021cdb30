using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Core.Http
{
    /// <summary>
    /// Encodes a request object's public properties and fields as <c>name=value</c> pairs.
    /// </summary>
    public static class UriQueryBuilder
    {
        /// <summary>
        /// URL-encoded pairs joined by <c>&amp;</c>, with <c>?</c> in front only when asked.
        /// </summary>
        public static string Build(object request, bool prependQuestionMark)
        {
            var type = request.GetType();
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => Pair(p.Name, p.GetValue(request)));
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => Pair(f.Name, f.GetValue(request)));

            var query = string.Join("&", properties.Concat(fields));
            return prependQuestionMark ? "?" + query : query;
        }

        /// <summary>
        /// <paramref name="uri"/> followed by <c>?</c> and the request's pairs.
        /// </summary>
        public static string Build(string uri, object request) => uri + Build(request, prependQuestionMark: true);

        static string Pair(string name, object value) =>
            Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
    }
}
