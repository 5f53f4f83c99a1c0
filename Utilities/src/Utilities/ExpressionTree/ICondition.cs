/*
 * Contract for anything that evaluates to a single boolean Result.
 */
namespace Utilities.ExpressionTree
{
  public interface ICondition
  {
    bool Result { get; }
  }
}
