/*
 * Text position styles; isNormal is zero and therefore the default.
 */
namespace HtmlTextBlock
{
  public enum aTextStyle
    {
    isNormal,
      isSubScript,
      isSuperScript
    }
}
