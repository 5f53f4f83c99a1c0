/*
 * Horizontal alignment; Unknown is zero and the default value.
 */
namespace HtmlTextBlock
{
  public enum hAlignType
    {
      Unknown,
      Left,
      Right,
      Centre
    }
}
