/*
 * Vertical alignment; TOP is zero and therefore the default.
 */
namespace Utilities.Enums
{
  public enum VerticalAlignment
  {
    TOP,
    BOTTOM,
    CENTER
  }
}
