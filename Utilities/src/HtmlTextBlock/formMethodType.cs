/*
 * Form method choices; Default is zero, before Get and Post.
 */
namespace HtmlTextBlock
{
  public enum formMethodType
    {
      Default,
      Get,
      Post
    }
}
