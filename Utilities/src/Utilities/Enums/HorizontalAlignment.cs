/*
 * Horizontal alignment; LEFT is zero and therefore the default.
 */
namespace Utilities.Enums
{
  public enum HorizontalAlignment
  {
    LEFT,
    RIGHT,
    CENTER
  }
}
