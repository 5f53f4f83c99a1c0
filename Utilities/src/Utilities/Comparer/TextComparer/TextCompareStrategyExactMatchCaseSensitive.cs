using System;

namespace Utilities.Comparer.TextComparer
{
    public class TextCompareStrategyExactMatchCaseSensitive : ITextCompareStrategy
    {
        private readonly string _displayName;

        public TextCompareStrategyExactMatchCaseSensitive(string displayName)
        {
            _displayName = displayName;
        }

        /// <summary>
        ///     Gibt den Anzeigenamen zurück.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        ///     Compares two text for an exact match, ensures processors too.
        /// </summary>
        /// <param name="searchText">Text to search for.</param>
        /// <param name="textToSearchIn">Text to search in.</param>
        /// <returns></returns>
        public bool Compare(string searchText, string textToSearchIn)
        {
            if (searchText == null || textToSearchIn == null) return false;
            return searchText.Equals(textToSearchIn);
        }
    }
}
