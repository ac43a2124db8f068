/*
 * Renders an exception and its chain of inner exceptions as one text: type name and message, then
 * either the full stack trace or only its lines carrying source file and line info.
 */
using System;
using System.Linq;
using System.Text;

namespace Valvonix.Toolbox.Tools
{
    public static class ExceptionExtensions
    {
        public static string ToLongString(this Exception exception, bool includeStackTraces = true)
        {
            if (exception == null)
                return "null exception";

            // The inner chain is rendered first, recursively, and appended last, so the outermost
            // exception comes first and the deepest last.
            string innerText = null;
            if (exception.InnerException != null)
                innerText = exception.InnerException.ToLongString(includeStackTraces);

            var text = $"{exception.GetType().Name}: {exception.Message ?? "-"}";
            if (includeStackTraces)
            {
                text += $"\n\t{exception.StackTrace}";
            }
            else
            {
                // Keeps only frames containing ".cs:line", one per line; a null StackTrace yields
                // null and nothing is appended.
                var sourceLines = exception.StackTrace?
                    .Split('\n')
                    .Where(line => line.Contains(".cs:line"))
                    .Aggregate(new StringBuilder(),
                        (sb, s) => sb.AppendLine(s),
                        sb => sb.ToString());

                if (!string.IsNullOrWhiteSpace(sourceLines))
                    text += $"\n\t{sourceLines}";
            }

            if (innerText != null)
                text += $"\nInnerException was {innerText}";

            return text;
        }
    }
}
