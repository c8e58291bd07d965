/*
 * Holds a value with a flag that is set whenever Value is assigned, even to default; the flag can
 * also be cleared directly.
 */
namespace LorneLix
{
    public class LazyProperty<T>
    {
        private T _value;
        public bool Loaded { get; set; }
        public T Value
        {
            get => _value;
            set
            {
                Loaded = true;
                _value = value;
            }            
        }
    }
}
