using System;

namespace Utilities.Comparer.TextComparer
{
    public class TextCompareStrategyEndsWithCaseInsensitive : ITextCompareStrategy
    {
        private readonly string _displayName;

        public TextCompareStrategyEndsWithCaseInsensitive(string displayName)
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
        ///     Compares two text to find out if searchText ends with textToSearchIn case insensitive, ensures processors too.
        /// </summary>
        /// <param name="searchText">Full text.</param>
        /// <param name="textToSearchIn">Text that must be the end of searchText.</param>
        /// <returns></returns>
        public bool Compare(string searchText, string textToSearchIn)
        {
            if (searchText == null || textToSearchIn == null) return false;
            return searchText.ToLower().EndsWith(textToSearchIn.ToLower());
        }
    }
}
