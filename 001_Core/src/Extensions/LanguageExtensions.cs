/*
 * Maps a language code string or a Languages value to a Language with a normalized code and name.
 * Both overloads cover the same four languages and fall back to English. The result code is always
 * en, de_DE, nl or pt_BR.
 */
using Core.Data.DTO;
using static Core.Domain.App.Constants;

namespace Core.Extensions
{
    public static class LanguageExtensions
    {
        /// <summary>
        /// Matching is exact and case-sensitive. The short codes "de" and "pt" are widened to their
        /// regional forms, and null or unknown codes give English.
        /// </summary>
        public static Language ToLanguage(this string code)
        {
            switch (code)
            {
                case "en":
                    return new Language("en", "english");

                case "de_DE":
                case "de":
                    return new Language("de_DE", "german");

                case "nl":
                    return new Language("nl", "dutch");

                case "pt_BR":
                case "pt":
                    return new Language("pt_BR", "brazil");
                default:
                    return new Language("en", "english");
            }
        }

        public static Language ToLanguage(this Languages language)
        {
            Language value;
            switch (language)
            {
                case Languages.English:
                    value = new Language("en", "english");
                    break;

                case Languages.German:
                    value = new Language("de_DE", "german");
                    break;

                case Languages.Dutch:
                    value = new Language("nl", "dutch");
                    break;
                case Languages.Brazil:
                    value = new Language("pt_BR", "brazil");
                    break;
                default:
                    value = new Language("en", "english");
                    break;
            }
            return value;
        }
    }
}
