/*
 * Re-indents compact JSON text, opening a new line after each opening bracket and comma and before
 * each closing bracket. Nesting depth is tracked with a counter, and whitespace outside strings is
 * dropped.
 */
using System.Text;

namespace fastJSON
{
    internal static class Formatter
    {
        public static string Indent = "   ";

        public static void AppendIndent(StringBuilder sb, int count)
        {
            for (; count > 0; --count)
                sb.Append(Indent);
        }

        /// <summary>
        /// Quoted strings are copied unchanged, escapes included, so brackets inside them do not
        /// change depth. For example, {"a":1} becomes "{", a line with three spaces then "a" : 1,
        /// and a line with "}".
        /// </summary>
        public static string PrettyPrint(string input)
        {
            StringBuilder sb = new StringBuilder();
            int depth = 0;
            int length = input.Length;

            char[] chars = input.ToCharArray();
            for (int i = 0; i < length; ++i)
            {
                char c = chars[i];

                // The loop ends with c holding the closing quote. The quote then falls through to
                // the final whitespace check and is appended there.
                if (c == '\"')
                {
                    bool didchk = true;
                    while (didchk)
                    {
                        sb.Append(c);
                        c = chars[++i];
                        // The character after a backslash is copied without checks, so an escaped
                        // quote does not end the string.
                        if (c == '\\')
                        {
                            sb.Append(c);
                            c = chars[++i];
                        }
                        else
                            if (c == '\"')
                            {
                                didchk = false;
                            }
                    }
                }
                if (c == '{' || c == '[')
                {
                    sb.Append(c);
                    sb.AppendLine();
                    AppendIndent(sb, ++depth);
                    continue;
                }
                if (c == '}' || c == ']')
                {
                    sb.AppendLine();
                    AppendIndent(sb, --depth);
                    sb.Append(c);
                    continue;
                }
                if (c == ',')
                {
                    sb.Append(c);
                    sb.AppendLine();
                    AppendIndent(sb, depth);
                    continue;
                }
                if (c == ':')
                {
                    sb.Append(" : ");
                    continue;
                }

                if (!char.IsWhiteSpace(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
