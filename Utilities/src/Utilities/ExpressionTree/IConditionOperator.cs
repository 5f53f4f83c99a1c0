/*
 * Produces one boolean from two given conditions.
 */
namespace Utilities.ExpressionTree
{
  public interface IConditionOperator
  {
    bool GetResult( ICondition condition1, ICondition condition2 );
  }
}
