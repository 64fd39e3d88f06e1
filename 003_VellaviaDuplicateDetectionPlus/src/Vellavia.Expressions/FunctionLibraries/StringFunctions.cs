namespace Vellavia.Expressions.FunctionLibraries
{
    #region Using Directives

    using System;
    using System.Linq;
    using System.Text;
    #if !NETSTANDARD1_3
    using System.Text.RegularExpressions;
    #endif
    using System.Web;

    #endregion // Using Directives

    /// <summary>
    /// Provides string support.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class StringFunctions
    {
        #region Public Methods 

        /// <summary>
        /// Returns a string value for a value formatted using a specific, supported .NET format string.
        /// See: https://msdn.microsoft.com/en-us/library/99ksw77b.aspx
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format string.</param>
        /// <returns>A string value.</returns>
        public static String ConvertToStringFormat(IFormattable value, String format)
        {
            return value.ToString(format, null);
        }

        /// <summary>
        /// Returns a string value for a specific value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string value.</returns>
        public static String ConvertToString(Object value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Concatenates one string to another if it is not null or empty.
        /// This is a useful workaround for passing two string parameters to custom function.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="suffix">The suffix.</param>
        /// <returns>A string value.</returns>
        public static String AppendIfNotNullOrEmpty(String prefix, String suffix)
        {
            return String.IsNullOrEmpty(prefix) ? prefix : prefix + suffix;
        }

        /// <summary>
        /// Returns an encoded HTML string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>An HTML encoded string.</returns>
        public static String HtmlEncode(String s)
        {
            return HttpUtility.HtmlEncode(s);
        }

        /// <summary>
        /// Returns an encoded URL string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>An URL encoded string.</returns>
        public static String UrlEncode(String s)
        {
            return HttpUtility.UrlEncode(s).Replace("'", "%27");
        }

        /// <summary>
        /// Returns a Base64 encoded string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>A Base64 encoded string.</returns>
        public static String Base64Encode(String s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// Returns a Base64 encoded string.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>A Base64 encoded string.</returns>
        public static String Base64EncodeBytes(Byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Converts an ASCII or Unicode code into a character.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>A string value.</returns>
        public static String Char(Int32 code)
        {
            return new String((Char)code, 1);
        }

        /// <summary>
        /// Returns a target string with all occurrences of a string replaced.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="find">The string to find.</param>
        /// <param name="replace">The string to replace.</param>
        /// <returns>A string value.</returns>
        public static String Replace(String target, String find, String replace)
        {
            return target.Replace(find, replace);
        }

        /// <summary>
        /// Returns a string with at most a maximum length.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="length">The length.</param>
        /// <returns>A string.</returns>
        public static String MaxLength(String s, Int32 length)
        {
            return s == null
                || s.Length <= length
                    ? s
                    : s.Substring(0, length);
        }

        /// <summary>
        /// Returns a string padded on the left to a total length.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="length">The length.</param>
        /// <param name="padding">The padding string.</param>
        public static String PadLeft(String s, Int32 length, String padding)
        {
            return s.PadLeft(length, padding[0]);
        }

        /// <summary>
        /// Returns a string padded on the right to a total length.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="length">The length.</param>
        /// <param name="padding">The padding string.</param>
        public static String PadRight(String s, Int32 length, String padding)
        {
            return s.PadRight(length, padding[0]);
        }

        /// <summary>
        /// Returns the length of a string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>A length.</returns>
        public static Int32 Length(String s)
        {
            return s.Length;
        }

        /// <summary>
        /// Returns a substring of a string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="start">The start index.</param>
        /// <param name="length">The length.</param>
        /// <returns>A string.</returns>
        public static String Substring(String s, Int32 start, Int32 length)
        {
            return s.Substring(start, length);
        }

        /// <summary>
        /// Returns the index of a string within a string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="value">The value.</param>
        /// <returns>An index.</returns>
        public static Int32 IndexOf(String s, String value)
        {
            return s.IndexOf(value);
        }

        /// <summary>
        /// Returns a string with the whitespace from the beginning removed.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>A string.</returns>
        public static String TrimStart(String s)
        {
            return s.TrimStart();
        }

        /// <summary>
        /// Returns a string with specific characters removed from the beginning.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="chars">The characters.</param>
        /// <returns>A string.</returns>
        public static String TrimStart(String s, String chars)
        {
            return s.TrimStart(chars.ToCharArray());
        }

        /// <summary>
        /// Returns a string with the whitespace from the end removed.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>A string.</returns>
        public static String TrimEnd(String s)
        {
            return s.TrimEnd();
        }

        /// <summary>
        /// Returns a string with specific characters removed from the end.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="chars">The characters.</param>
        /// <returns>A string.</returns>
        public static String TrimEnd(String s, String chars)
        {
            return s.TrimEnd(chars.ToCharArray());
        }

        /// <summary>
        /// Returns a string with the whitespace removed from the beginning and end.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>A string.</returns>
        public static String Trim(String s)
        {
            return s.Trim();
        }

        /// <summary>
        /// Returns a string with specific characters removed from the beginning and end.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="chars">The characters.</param>
        /// <returns>A string.</returns>
        public static String Trim(String s, String chars)
        {
            return s.Trim(chars.ToCharArray());
        }

        /// <summary>
        /// Returns true if the input matches a regular expression pattern.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="pattern">The pattern.</param>
        /// <returns>True if the input matches the pattern.</returns>
        #if !NETSTANDARD1_3
        public static Boolean RegexMatch(String input, String pattern)
        {
            return Regex.IsMatch(input, pattern);
        }
        #endif

        /// <summary>
        /// Returns a group matched within the input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="pattern">The pattern.</param>
        /// <param name="groupName">The group name.</param>
        /// <returns>The group value.</returns>
        #if !NETSTANDARD1_3
        public static String RegexGroup(String input, String pattern, String groupName)
        {
            var match = Regex.Match(input, pattern);
            return match.Success
                ? match.Groups[groupName].Value
                : null;
        }
        #endif

        /// <summary>
        /// Returns a string with any occurences within the input of the pattern replaced with a new string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="pattern">The pattern.</param>
        /// <param name="replacement">The replacement.</param>
        /// <returns>The input with replacements.</returns>
        #if !NETSTANDARD1_3
        public static String RegexReplace(String input, String pattern, String replacement)
        {
            return Regex.Replace(input, pattern, replacement);
        }
        #endif

        /// <summary>
        /// Returns a GUID parsed from a string.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <returns>A GUID value.</returns>
        public static Guid ParseGuid(String input)
        {
            return new Guid(input);
        }

        /// <summary>
        /// Returns a string converted to uppercase.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>The uppercase string.</returns>
        public static String UpperCase(String s)
        {
            return s.ToUpper();
        }

        /// <summary>
        /// Returns a string converted to lowercase.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>The lowercase string.</returns>
        public static String LowerCase(String s)
        {
            return s.ToLower();
        }

        /// <summary>
        /// Returns the n leftmost characters in a string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="length">The length.</param>
        /// <returns>The leftmost characters</returns>
        public static String Left(String s, Int32 length)
        {
            return s.Length <= length
                ? s
                : s.Substring(0, length);
        }

        /// <summary>
        /// Returns the n rightmost characters in a string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="length">The length.</param>
        /// <returns>The rightmost characters</returns>
        public static String Right(String s, Int32 length)
        {
            return s.Length <= length
                ? s
                : s.Substring(s.Length - length, length);
        }

        #endregion // Public Methods 
    }
}
