/*
 * Bullet styles for lists; None is zero, the default value.
 */
using System;

namespace HtmlTextBlock
{
  public enum bulletStyleType
    {
    None,
      Circle,
      Square,
      Decimal,
      UpperAlpha,
      LowerAlpha,
      UpperRoman,
      LowerRoman
    }
}
