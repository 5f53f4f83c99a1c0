/*
 * Compares two IComparable values; each operator carries an integer Id.
 */
using System;

namespace Utilities.ExpressionTree
{
  public interface IOperator
  {
    int Id { get; }
    bool Compare( IComparable left, IComparable right );
  }
}
