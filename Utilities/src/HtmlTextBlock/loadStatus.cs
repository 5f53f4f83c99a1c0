/*
 * Loading stages; Idle is zero, so a fresh value reads Idle.
 */
namespace HtmlTextBlock
{
  public enum loadStatus
    {
      Idle,
      Load,
      Update,
      Draw,
      Overlay
    }
}
