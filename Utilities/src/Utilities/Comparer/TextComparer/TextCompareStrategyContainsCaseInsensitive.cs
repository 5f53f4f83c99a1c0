using System;

namespace Utilities.Comparer.TextComparer
{
    public class TextCompareStrategyContainsCaseInsensitive : ITextCompareStrategy
    {
        private readonly string _displayName;

        public TextCompareStrategyContainsCaseInsensitive(string displayName)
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
        ///     Compares two text case insensitive, ensures processors too.
        /// </summary>
        /// <param name="searchText">Text to search for.</param>
        /// <param name="textToSearchIn">Text that must contains searchText.</param>
        /// <returns></returns>
        public bool Compare(string searchText, string textToSearchIn)
        {
            if (searchText == null || textToSearchIn == null) return false;
            return textToSearchIn.ToLower().Contains(searchText.ToLower());
        }
    }
}
