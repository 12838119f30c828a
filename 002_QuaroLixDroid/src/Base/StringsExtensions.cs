/*
 * String helpers: one capitalizes the first character, the other maps a language code to a
 * resource locale qualifier.
 */
using System;
using System.Linq;

namespace QuaroLix.Droid.Base
{
    public static class StringsExtensions
    {
        /// <summary>
        /// Null and empty input both give an empty string, and "abc" gives "Abc".
        /// </summary>
        public static string FirstCharToUpper(this string input) =>
            input switch
            {
                null => string.Empty,
                "" => string.Empty,
                _ => input.First().ToString().ToUpper() + input.Substring(1)
            };

        /// <summary>
        /// Unknown codes and null fall back to "en"; "pt" and "pt_BR" both give "pt-rBR".
        /// </summary>
        public static string ToLocaleString(this string language) =>
            language switch
            {
                "en" => "en",
                "de_DE" => "de",
                "de" => "de",
                "nl" => "nl",
                "pt_BR" => "pt-rBR",
                "pt" => "pt-rBR",
                _ => "en"
            };
    }
}
