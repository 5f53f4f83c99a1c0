/*
 * Contract for an expression node whose Result is any IComparable.
 */
using System;

namespace Utilities.ExpressionTree
{
  public interface IExpression
  {
    IComparable Result { get; }
  }
}
