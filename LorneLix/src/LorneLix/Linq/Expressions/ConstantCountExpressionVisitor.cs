using System.Linq.Expressions;

namespace LorneLix.Linq.Expressions
{
    /// <summary>
    /// Counts the constant nodes of the expressions it visits, including those inside invoked
    /// lambdas; the count adds up over several Visit calls.
    /// </summary>
    public class ConstantCountExpressionVisitor : ExpressionVisitor
    {
        public int Count { get; private set; }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            Count++;
            return base.VisitConstant(node);
        }
    }
}
