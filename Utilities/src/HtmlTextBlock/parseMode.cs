/*
 * Parsing modes; Text is zero, so default parsing is Text.
 */
namespace HtmlTextBlock
{
  public enum parseMode
    {
      Text,
  Html,
  BBCode
    }
}
