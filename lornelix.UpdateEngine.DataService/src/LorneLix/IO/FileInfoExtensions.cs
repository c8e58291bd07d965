using System.IO;

namespace LorneLix.IO
{
    public static class FileInfoExtensions
    {
        /// <summary>
        /// Moves the file to destinationFile, replacing a file already there; the FileInfo then
        /// describes the moved file.
        /// </summary>
        public static void SafeMove(this FileInfo file, string destinationFile)
        {
            if (File.Exists(destinationFile))
            {
                File.Delete(destinationFile);
            }
            file.MoveTo(destinationFile);
        }
    }
}
