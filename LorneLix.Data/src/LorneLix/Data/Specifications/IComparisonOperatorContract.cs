using System;
using System.CodeDom.Compiler;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;


namespace LorneLix.Data.Specifications
{
    [GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    [ContractClassFor(typeof(IComparisonOperator<>))]
    public abstract class IComparisonOperatorContract<T> : IComparisonOperator<T>
    {
        Expression<Func<T, T, bool>> IComparisonOperator<T>.ComparisonExpression
        {
            get { throw new NotImplementedException(); }
        }

        Expression IComparisonOperator<T>.GetExpression(Expression left, Expression right)
        {
            throw new NotImplementedException();
        }

        string IComparisonOperator.Description
        {
            get { throw new NotImplementedException(); }
        }
    }
}
