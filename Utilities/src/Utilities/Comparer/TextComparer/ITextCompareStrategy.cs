/*
 * Named strategy deciding whether search text matches within another string.
 */
namespace Utilities.Comparer.TextComparer
{
  public interface ITextCompareStrategy
  {
    string DisplayName { get; }
    bool Compare(string searchText, string textToSearchIn);
  }
}
