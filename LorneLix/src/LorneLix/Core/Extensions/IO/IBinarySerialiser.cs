/*
 * Writes a value through a BinaryWriter and reads it back via BinaryReader.
 */
using LorneLix.Collections;
using LorneLix.Disposables;

namespace LorneLix.Core.Extensions.IO
{
    public interface IBinarySerialiser<T>
    {
        void ToBinary(System.IO.BinaryWriter binaryWriter, T data);
        T FromBinary(System.IO.BinaryReader binaryReader);
    }
}
