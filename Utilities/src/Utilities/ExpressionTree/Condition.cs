/*
 * Builds boolean expression trees. A Condition compares two expressions through an operator, and a
 * ConditionLinker joins two conditions through an and or an or operator. Because both implement
 * ICondition, linkers nest to any depth. Nothing is cached: every read of Result re-evaluates the
 * whole subtree, and ToString reads Result too, so formatting a tree evaluates it.
 */
using System;
using Utilities.Annotations;

namespace Utilities.ExpressionTree
{
    public class Condition : ICondition
    {
        public bool Result
        {
            get
            {
                // Both sides are evaluated before Operator.Compare is called, unlike with the
                // linker operators.
                return Operator.Compare(Left.Result, Right.Result);
            }
        }

        public IExpression Left { get; private set; }
        public IOperator Operator { get; private set; }
        public IExpression Right { get; private set; }

        /// <summary>
        /// All three parts are required and checked here, and the private setters keep them
        /// non-null after construction.
        /// </summary>
        public Condition([NotNull] IExpression left, [NotNull] IOperator op, [NotNull] IExpression right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (op == null)
            {
                throw new ArgumentNullException("op");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            Left = left;
            Operator = op;
            Right = right;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} = {3}", Left, Operator, Right, Result);
        }
    }

    public class ConditionLinker : ICondition
    {
        public ICondition Condition1 { get; set; }

        public IConditionOperator ConditionOperator { get; set; }

        public ICondition Condition2 { get; set; }

        public bool Result
        {
            get
            {
                // The operator receives the conditions rather than their results, so it decides
                // which ones to evaluate.
                return ConditionOperator.GetResult(Condition1, Condition2);
            }
        }

        public ConditionLinker([NotNull] ICondition condition1, [NotNull] IConditionOperator conditionOperator, [NotNull] ICondition condition2)
        {
            if (condition1 == null)
            {
                throw new ArgumentNullException("condition1");
            }

            if (conditionOperator == null)
            {
                throw new ArgumentNullException("conditionOperator");
            }

            if (condition2 == null)
            {
                throw new ArgumentNullException("condition2");
            }

            Condition1 = condition1;
            ConditionOperator = conditionOperator;
            Condition2 = condition2;
        }

        public override string ToString()
        {
            // Each nested condition's text, which itself ends in = and its result, is wrapped in
            // parentheses, so every level of the tree shows its own value.
            return string.Format("({0}) {1} ({2}) = {3}", Condition1, ConditionOperator, Condition2, Result);
        }
    }

    public class ConditionOperatorAndAlso : IConditionOperator
    {
        public bool GetResult(ICondition condition1, ICondition condition2)
        {
            // This short-circuits: condition2 is not evaluated when condition1 is false.
            return condition1.Result && condition2.Result;
        }

        public override string ToString()
        {
            return "&&";
        }
    }

    public class ConditionOperatorOrElse : IConditionOperator
    {
        public bool GetResult(ICondition condition1, ICondition condition2)
        {
            // This short-circuits: condition2 is not evaluated when condition1 is true.
            return condition1.Result || condition2.Result;
        }

        public override string ToString()
        {
            return "||";
        }
    }
}
