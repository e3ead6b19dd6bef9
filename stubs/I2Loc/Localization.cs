// Stand-in for the I2 Localization package (I2.Loc): the current language and localized strings
// that give the current language's text for their term, from translations the host loads.
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        /// The language the texts are shown in ("English", "Chinese (Simplified)"...).
        public static string CurrentLanguage { get; set; } = "English";

        /// Loaded by the host: language -> term -> text. A term with no text here shows as itself.
        public static Dictionary<string, Dictionary<string, string>> Translations = new Dictionary<string, Dictionary<string, string>>();

        internal static string Translate(string term)
        {
            if (term == null) return null;
            if (CurrentLanguage != null && Translations.TryGetValue(CurrentLanguage, out var texts)
                && texts != null && texts.TryGetValue(term, out var text) && text != null)
                return text;
            return term;
        }
    }

    /// A term whose text is looked up in the current language each time it is read.
    public struct LocalizedString
    {
        readonly string term;

        public LocalizedString(string term) { this.term = term; }

        public static implicit operator LocalizedString(string term) => new LocalizedString(term);
        public static implicit operator string(LocalizedString s) => LocalizationManager.Translate(s.term);

        public override string ToString() => LocalizationManager.Translate(term);
    }
}
