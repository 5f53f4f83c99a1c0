/*
 * Two markers for the start and end of a selection.
 */
namespace HtmlTextBlock
{
  public enum selectInfoPairs
    {
  sStart,
  sEnd
  }
}
