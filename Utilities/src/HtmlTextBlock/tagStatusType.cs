/*
 * Tag interaction states; Normal is zero, the default state.
 */
namespace HtmlTextBlock
{
  public enum tagStatusType
    {
      Normal,
      Focused,
      Active
    }
}
