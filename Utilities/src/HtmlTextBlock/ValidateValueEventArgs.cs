/*
 * Arguments of the OnValidateValue callback: the value to check, and whether it is valid (a
 * handler clears IsValid to reject it).
 */
using System;

namespace HtmlTextBlock
{
  public class ValidateValueEventArgs : EventArgs
  {
    public ValidateValueEventArgs(string value)
    {
      Value = value;
      IsValid = true;
    }

    public string Value { get; private set; }
    public bool IsValid { get; set; }
  }
}
