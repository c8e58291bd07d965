/*
 * Declares a one-method contract that maps an input object to another object.
 */
namespace lornelix.UpdateEngine
{
    public interface IValueConverter
    {
        object Convert(object inputValue); 
    }
}
