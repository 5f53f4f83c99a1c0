/*
 * Position styles; Static is zero, so it is the default.
 */
namespace HtmlTextBlock
{
  public enum positionStyleType
    {
      Static,
  Relative,
  Absolute,
  Fixed,
  Inherited
    }
}
