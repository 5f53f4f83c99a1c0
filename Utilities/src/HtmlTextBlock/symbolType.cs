/*
 * Symbol groups; Reserved is zero and therefore the default value.
 */
namespace HtmlTextBlock
{
  public enum symbolType
    {
      Reserved,
      European,
      Symbol,
      Scientific,
      Shape
    }
}
