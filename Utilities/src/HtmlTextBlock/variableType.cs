/*
 * Variable kinds; Number is zero, so it is the default.
 */
using System;

namespace HtmlTextBlock
{
  public enum variableType
    {
      Number,
      Alpha,
      String,
      Formated,
      Paragraph
    }
}
