/*
 * Token kinds; eSpace is zero, so an unset value reads eSpace.
 */
namespace HtmlTextBlock
{
  public enum elementType
  {
    eSpace,
    eText,
    eSymbol,
    eId,
    eClass,
    eStyle,
    eDash
    }
}
