using System;
using System.IO;
using System.Text.RegularExpressions;

namespace lornelix.UpdateEngine.DataService
{
    /// <summary>
    /// Describes a file that has been retrieved from the Data Service's Outgoing folder.
    /// </summary>
    public class DataServiceFile : IEquatable<DataServiceFile>
    {

        /// <summary>
        /// Greedy prefix backtracks so FileTime is the last run of 16 digits in the name, and
        /// anything after it, such as the extension, is dropped. For example,
        /// "Stock1234567890123456.dat" gives prefix "Stock" and time 1234567890123456. Sixteen
        /// digits never exceed long.MaxValue, so the parse cannot overflow.
        /// </summary>
        private static readonly Regex OrderRegex = new Regex(@"(?<FilePrefix>.*)(?<FileTime>[0-9]{16})", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        #region public properties

        /// <summary>
        /// The path to the data service file.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// The actual file name of this data service file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The portion of the file name that describes the type of data the file contains.
        /// </summary>
        /// <value>
        /// The file prefix.
        /// </value>
        public string FilePrefix { get; set; }

        /// <summary>
        /// The portion of the file name that identifies the file in sequential order.
        /// </summary>
        public long FileTime { get; set; }
        #endregion
        #region public constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DataServiceFile"/> class.
        /// </summary>
        /// <param name="filePath">The path to the data service file.</param>
        public DataServiceFile(string filePath)
        {
            FilePath = filePath;
            // Only the file name is matched, so digits in folder names never affect FileTime.
            FileName = Path.GetFileName(filePath);

            var regMatch = OrderRegex.Match(FileName);
            if (regMatch.Success)
            {
                FilePrefix = regMatch.Groups["FilePrefix"].Value;
                FileTime = long.Parse(regMatch.Groups["FileTime"].Value);
            }
            else
            {
                // A name without 16 digits sorts as -1 and leaves FilePrefix null.
                FileTime = -1;
            }
        }
        #endregion
        #region overridden methods
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return FilePath;
        }
        #region IEquatable<DataServiceFile> Members

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Objects of another type become null here and compare unequal.
            return Equals(obj as DataServiceFile);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return FilePath.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="DataServiceFile" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="DataServiceFile" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(DataServiceFile other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality is ordinal and case-sensitive on the full path, matching GetHashCode.
            return FilePath.Equals(other.FilePath);
        }
        #endregion
        #endregion

        public void Move(string destinationFolder)
        {
            var destFullPath = Path.Combine(destinationFolder, FileName);
            // Without this check the same path would be deleted below and the file lost. The
            // comparison uses full paths and ignores case, so relative or case-variant forms match.
            if (string.Equals(Path.GetFullPath(destFullPath), Path.GetFullPath(FilePath), StringComparison.OrdinalIgnoreCase)) return; // already there

            // File.Move throws when the destination exists, so any file of that name is removed
            // first.
            if (File.Exists(destFullPath)) File.Delete(destFullPath);
            File.Move(FilePath, destFullPath);

            // update our record
            FilePath = destFullPath;
        }
    }
}
