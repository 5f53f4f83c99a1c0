/*
 * One parsed HTML tag: its lower-case name and the raw variable text that followed the name
 * (for example "href=\"x\" class=\"y\"").
 */
namespace HtmlTextBlock
{
  public class HtmlTag
  {
    private readonly string name;
    private readonly string variables;

    public HtmlTag(string name, string variables)
    {
      this.name = name == null ? "" : name.ToLower();
      this.variables = variables ?? "";
    }

    public string Name { get { return name; } }
    public string Variables { get { return variables; } }

    public override string ToString()
    {
      return variables.Length == 0 ? "<" + name + ">" : "<" + name + " " + variables + ">";
    }
  }
}
