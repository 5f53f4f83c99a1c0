/*
 * Side selector; _default is zero, ahead of the four real sides.
 */
namespace HtmlTextBlock
{
  public enum fourSide
  {
    _default,
    _left,
    _top,
    _right,
    _bottom
  }
}
