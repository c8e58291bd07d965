/*
 * Extension methods that read an image or an icon from a ResourceManager. The resource may be
 * stored as the object itself or as a Base64 string, and a string is decoded into a new Bitmap or
 * Icon.
 */
using System.Drawing;
using System.IO;
using System.Resources;

namespace LorneLix.Licence.WinForms
{
    public static class ResourceExtensions
    {
        public static Image GetResourceImage(this ResourceManager resources, string resourceName)
        {
                object obj = resources.GetObject(resourceName);
        
                // The exact type check means any non-string value is cast directly, and the cast
                // throws if it is not an Image. A missing resource, for which GetObject returns
                // null, throws at GetType.
                if (obj.GetType() == typeof(string))
                {
                    var imageBytes = System.Convert.FromBase64String((string)obj);
                    // The stream is not disposed here: a Bitmap created from a stream needs that
                    // stream open for as long as the image is used.
                    var imageStream = new MemoryStream(imageBytes);
        
                    return new Bitmap(imageStream);
                }
                else
                {
                    return (Image)obj;
                }
        }
        
        public static Icon GetResourceIcon(this ResourceManager resources, string resourceName)
        {
            object obj = resources.GetObject(resourceName);
        
                // Same rule as for images: only an exact string is decoded, and anything else must
                // already be an Icon.
                if (obj.GetType() == typeof(string))
                {
                    var iconBytes = System.Convert.FromBase64String((string)obj);
                    var iconStream = new MemoryStream(iconBytes);
        
                    return new Icon(iconStream);
                }
                else
                {
                    return (Icon)obj;
                }
        }
    }
}
