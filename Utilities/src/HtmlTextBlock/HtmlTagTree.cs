/*
 * Acts as the always-present root of an HTML tag tree: it accepts any tag as a child and renders
 * its descendants as an indented text outline, one node per line.
 */
namespace HtmlTextBlock
{
    public class HtmlTagTree : HtmlTagNode
    {
        public HtmlTagTree() : base(null, null)
        {
            // The root carries a fixed placeholder tag named "master" so that it still has a tag.
            this.isRoot = true;
            tag = new HtmlTag("master", "");
        }

        public override bool CanAdd(HtmlTag aTag)
        {
            return true;
        }


        static string printNode(int level, HtmlTagNode node)
        {
            // Indent is one space plus two per level, so level 0 gets one space and level 2 gets
            // five.
            string levelS = " ";
            string result = "";
            for (int i = 0; i < level; ++i)
            {
                levelS += "  ";
            }
            result += levelS + node.ToString() + "\r\n";
            foreach (HtmlTagNode node1 in node)
            {
                result += printNode(level + 1, node1);
            }
            return result;
        }

        public override string ToString()
        {
            string result = "";

            // The root itself is not printed, so its direct children start at level 0.
            foreach (HtmlTagNode node in this)
            {
                result += printNode(0, node);
            }

            return result;

        }
    }
}
