/*
 * Content source kinds; ltString is zero and the default value.
 */
namespace HtmlTextBlock
{
  public enum loadType
    {
      ltString,
  ltFile,
  ltWeb,
  ltWebNoCache
    }
}
