/*
 * Vertical alignment; Unknown is zero and there is no centre member.
 */
namespace HtmlTextBlock
{
  public enum vAlignType
    {
      Unknown,
      Top,
      Bottom
    }
}
