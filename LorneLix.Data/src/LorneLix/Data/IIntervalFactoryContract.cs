using System;

namespace LorneLix.Data
{
    [System.CodeDom.Compiler.GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    public abstract class IIntervalFactoryContract<TInterval> : IIntervalFactory<TInterval>
    where TInterval : IInterval
{
        public TimeSpan Period
        {
            get { throw new NotImplementedException(); }
        }

        public int GetCountBetween(TInterval start, TInterval end)
        {
            if (start == null) throw new ArgumentNullException("start");
            if (end == null) throw new ArgumentNullException("end");

            throw new NotImplementedException();
        }

        TInterval IIntervalFactory<TInterval>.Create(DateTimeOffset date)
        {
            throw new NotImplementedException();
        }

        TInterval IIterator<TInterval>.GetNext(TInterval current)
        {
            if (current == null) throw new ArgumentNullException("current");
            throw new NotImplementedException();
        }

        TInterval IIterator<TInterval>.GetPrevious(TInterval current)
        {
            if (current == null) throw new ArgumentNullException("current");
            throw new NotImplementedException();
        }
    }
}
