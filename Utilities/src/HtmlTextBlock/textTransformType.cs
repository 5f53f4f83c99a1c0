/*
 * Text case transforms; None is zero, meaning no transform applied.
 */
namespace HtmlTextBlock
{
  public enum textTransformType
    {
      None,
      Uppercase,
      Lowercase,
      Capitalize
    }
}
