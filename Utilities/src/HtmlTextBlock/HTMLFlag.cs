/*
 * Feature categories; None is declared last, so default value is TextFormat.
 */
namespace HtmlTextBlock
{
  public enum HTMLFlag
  {
  TextFormat,
  Element,
  Dynamic,
  Table,
  Controls,
  Search,
  Xml,
  Region,
  Variable,
  None
  }
}
