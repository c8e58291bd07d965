using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace LorneLix
{
    [GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Used for defining Code Contracts")]
    [ContractClassFor(typeof(IRange<>))]
    public abstract class IRangeContract<T> : IRange<T>
    {
        T IRange<T>.Start
        {
            get => throw new NotImplementedException();
        }

        T IRange<T>.End
        {
            get => throw new NotImplementedException();
        }

        bool IRange<T>.Contains(T other) => throw new NotImplementedException();
        bool IRange<T>.Contains(IRange<T> other) => throw new NotImplementedException();
        bool IRange<T>.Overlaps(IRange<T> other) => throw new NotImplementedException();

        int IComparable<IRange<T>>.CompareTo(IRange<T> other) => throw new NotImplementedException();

        int IComparable<T>.CompareTo(T other) => throw new NotImplementedException();
        public bool Equals(IRange<T> other) => throw new NotImplementedException();
    }
}
