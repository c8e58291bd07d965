/*
 * Plain data holder pairing a value with a section name and a property name.
 */
namespace LorneLix.Configuration
{
    public class Setting
    {
        public string SectionName { get; set; }
        public string PropertyName { get; set; }
        public object Value { get; set; }
    }
}
