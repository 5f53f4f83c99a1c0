/*
 * Node of an HTML tag tree: holds its tag, its parent and its child nodes in document order.
 * A node without a tag accepts no children; HtmlTagTree, the root, accepts every tag.
 */
using System.Collections;
using System.Collections.Generic;

namespace HtmlTextBlock
{
  public class HtmlTagNode : IEnumerable<HtmlTagNode>
  {
    protected HtmlTagNode parentNode;
    protected HtmlTag tag;
    protected bool isRoot;
    private readonly List<HtmlTagNode> childNodes = new List<HtmlTagNode>();

    public HtmlTagNode(HtmlTagNode parentNode, HtmlTag tag)
    {
      this.parentNode = parentNode;
      this.tag = tag;
    }

    public HtmlTag Tag { get { return tag; } }
    public HtmlTagNode Parent { get { return parentNode; } }
    public bool IsRoot { get { return isRoot; } }

    public virtual bool CanAdd(HtmlTag aTag)
    {
      return aTag != null && tag != null;
    }

    /// <summary>
    /// Adds aTag as the last child and returns its node, or null when CanAdd refuses it.
    /// </summary>
    public HtmlTagNode Add(HtmlTag aTag)
    {
      if (!CanAdd(aTag))
        return null;
      var node = new HtmlTagNode(this, aTag);
      childNodes.Add(node);
      return node;
    }

    public IEnumerator<HtmlTagNode> GetEnumerator()
    {
      return childNodes.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public override string ToString()
    {
      return tag == null ? "" : tag.ToString();
    }
  }
}
