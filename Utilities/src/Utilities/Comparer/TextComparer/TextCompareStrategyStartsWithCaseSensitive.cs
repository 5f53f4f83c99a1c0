using System;

namespace Utilities.Comparer.TextComparer
{
    public class TextCompareStrategyStartsWithCaseSensitive : ITextCompareStrategy
    {
        private readonly string _displayName;

        public TextCompareStrategyStartsWithCaseSensitive(string displayName)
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
        ///     Compares two text case sensitive if the starts off the search text is the same as text to search in, ensures
        ///     processors too.
        /// </summary>
        /// <param name="searchText">Text to search in.</param>
        /// <param name="textToSearchIn">
        ///     Text that must be the start of the search text.
        /// </param>
        public bool Compare(string searchText, string textToSearchIn)
        {
            if (searchText == null || textToSearchIn == null) return false;
            return searchText.StartsWith(textToSearchIn);
        }
    }
}
