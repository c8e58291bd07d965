/*
 * Loads an image resource that may be stored as a Base64 string or as an Image object.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;

namespace LorneLix.Net.Http;

public static class ResourceExtensions
{
    public static Image GetResourceImage(this ResourceManager resources, string resourceName)
    {
        var imageObject = resources.GetObject(resourceName);
        // A string is decoded and wrapped in a Bitmap; any other object is cast to Image.
        if (imageObject.GetType() == typeof(string))
        {
            var imageBytes = Convert.FromBase64String((string)imageObject);
            var imageStream = new MemoryStream(imageBytes);
            return new Bitmap(imageStream);
        }
        return (Image)imageObject;
    }
}
