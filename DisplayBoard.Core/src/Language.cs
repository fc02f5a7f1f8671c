/*
 * Maps each interface language to a fixed culture and back. A culture with no exact match falls
 * back to German when its name starts with "de", and to English otherwise.
 */
using System;
using System.Globalization;

namespace DisplayBoard.Core
{
    public enum UiLanguage
    {
        German,
        English
    }

    public static class Language
    {
        public static CultureInfo ToCultureInfo(this UiLanguage language)
        {
            switch (language)
            {
                case UiLanguage.German:
                    return CultureInfo.GetCultureInfo("de-DE");
                case UiLanguage.English:
                    return CultureInfo.GetCultureInfo("en-US");
                default:
                    return CultureInfo.CurrentCulture;
            }
        }

        public static UiLanguage ToUiLanguage(this CultureInfo ci)
        {
            foreach (var language in (UiLanguage[]) Enum.GetValues(typeof(UiLanguage)))
            {
                // Cultures must match de-DE or en-US exactly. For example, de-AT fails here and
                // reaches the prefix test, which gives German, while fr-FR ends up as English.
                if (Equals(language.ToCultureInfo(), ci))
                {
                    return language;
                }
            }

            if (ci.Name.StartsWith("de"))
            {
                return UiLanguage.German;
            }

            return UiLanguage.English;
        }
    }
}
