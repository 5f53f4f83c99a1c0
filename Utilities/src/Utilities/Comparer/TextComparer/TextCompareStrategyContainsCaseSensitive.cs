using System;

namespace Utilities.Comparer.TextComparer
{
    public class TextCompareStrategyContainsCaseSensitive : ITextCompareStrategy
    {
        private readonly string _displayName;

        public TextCompareStrategyContainsCaseSensitive(string displayName)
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
        ///     Compares two text case sensitive, ensures processors too.
        /// </summary>
        /// <param name="searchText">Text to search for.</param>
        /// <param name="textToSearchIn">Text that must contains searchText.</param>
        /// <returns></returns>
        public bool Compare(string searchText, string textToSearchIn)
        {
            if (searchText == null || textToSearchIn == null) return false;
            return textToSearchIn.Contains(searchText);
        }
    }
}
