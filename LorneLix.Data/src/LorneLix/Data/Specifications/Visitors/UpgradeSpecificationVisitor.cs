/*
 * Rebuilds a specification tree over TOld as a tree over TNew during a post-order visit, using a
 * stack. Each leaf is converted by ConvertSpecification and pushed. After its children have been
 * visited, And and Or each pop two entries and push the combined result, and Not pops one. When a
 * visit is finished the root is the single entry left, which UpgradedSpecification reads; before
 * any visit Peek throws InvalidOperationException.
 */
using System.Collections.Generic;

namespace LorneLix.Data.Specifications.Visitors
{
  public abstract class UpgradeSpecificationVisitor<TOld, TNew> : SpecificationVisitor<TOld>
  {
    private readonly Stack<ISpecification<TNew>> _stack = new Stack<ISpecification<TNew>>();

    public ISpecification<TNew> UpgradedSpecification
    {
      get { return _stack.Peek(); }
    }

    protected override void AfterAndVisitChildren(AndSpecification<TOld> connectiveSpecification)
    {
      // The right operand was pushed last, so it is popped first. For A And B the stack holds A,
      // B; B is popped into member1 and A into member2, and the result is And(A, B), which keeps
      // the original operand order.
      ISpecification<TNew> member1 = _stack.Pop();
      ISpecification<TNew> member2 = _stack.Pop();
      var item = new AndSpecification<TNew>(member2, member1);
      _stack.Push(item);
    }

    protected override void AfterOrVisitChildren(OrSpecification<TOld> connectiveSpecification)
    {
      ISpecification<TNew> member1 = _stack.Pop();
      ISpecification<TNew> member2 = _stack.Pop();
      var item = new OrSpecification<TNew>(member2, member1);
      _stack.Push(item);
    }

    protected override void AfterNotVisitChildren(NotSpecification<TOld> connectiveSpecification)
    {
      var not = new NotSpecification<TNew>(_stack.Pop());
      _stack.Push(not);
    }

    protected override void NonLogicalConnectiveVisit(ISpecification<TOld> visitable)
    {
      ISpecification<TNew> convertedSpecification = ConvertSpecification(visitable);
      _stack.Push(convertedSpecification);
    }

    protected abstract ISpecification<TNew> ConvertSpecification(ISpecification<TOld> oldSpecification);

  }
}
