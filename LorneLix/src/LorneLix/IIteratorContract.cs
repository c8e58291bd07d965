using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace LorneLix
{
    [GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Used for defining Code Contracts")]
    [ContractClassFor(typeof(IIterator<>))]
    public abstract class IIteratorContract<T> : IIterator<T>
    {
        public int GetCountBetween(T start, T end) => throw new NotImplementedException();
        T IIterator<T>.GetNext(T current) { throw new NotImplementedException(); }
        T IIterator<T>.GetPrevious(T current) { throw new NotImplementedException(); }
    }
}
