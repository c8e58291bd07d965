using System;

namespace LorneLix.Data
{
    [System.CodeDom.Compiler.GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    public abstract class IDataDateRangeContract<T> : IDataDateRange<T>
    {
        T IDataDateRange<T>.Data
        {
            get { throw new NotImplementedException(); }
        }

        DateTimeOffset IDateRange.Start
        {
            get { throw new NotImplementedException(); }
        }

        DateTimeOffset IDateRange.End
        {
            get { throw new NotImplementedException(); }
        }

        int IComparable<DateTimeOffset>.CompareTo(DateTimeOffset other)
        {
            throw new NotImplementedException();
        }

        int IComparable<IDateRange>.CompareTo(IDateRange other)
        {
            throw new NotImplementedException();
        }
    }
}
