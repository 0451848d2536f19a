using System;

namespace DALVERO.Core
{
    /// <summary>
    /// A localized string: its text in the current language, with {0}, {1}... for parameters.
    /// </summary>
    [Serializable]
    public class LocalizedStringEntry
    {
        public string text;

        public LocalizedStringEntry(string text)
        {
            this.text = text;
        }

        public string GetLocalizedString()
        {
            return text;
        }

        public string GetLocalizedParamString(string[] args)
        {
            return string.Format(text, args);
        }
    }
}
