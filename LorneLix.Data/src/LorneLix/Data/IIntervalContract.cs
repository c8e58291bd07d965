namespace LorneLix.Data
{
    using System;

    [System.CodeDom.Compiler.GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    public abstract class IIntervalContract<TInterval> : IInterval<TInterval> where TInterval : class, IInterval<TInterval>
    {
        TInterval IIterable<TInterval>.Next()
        {
            throw new NotImplementedException();
        }

        TInterval IIterable<TInterval>.Previous()
        {
            throw new NotImplementedException();
        }

        DateTimeOffset IInterval.IntervalStart
        {
            get { throw new NotImplementedException(); }
        }

        DateTimeOffset IInterval.IntervalEnd
        {
            get { throw new NotImplementedException(); }
        }

        TimeSpan IInterval.Period
        {
            get { throw new NotImplementedException(); }
        }

        int IComparable<IInterval>.CompareTo(IInterval other)
        {
            throw new NotImplementedException();
        }

        int IComparable.CompareTo(object obj)
        {
            throw new NotImplementedException();
        }
    }
}
