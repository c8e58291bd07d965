using System;
using System.Collections.Generic;
using LorneLix.Extensions;


namespace lornelix.UpdateEngine.DataService
{
    /// <summary>
    /// Comparer which sorts data service files by their timestamp attribute
    /// </summary>
    public class DataServiceFileComparer : Comparer<DataServiceFile>
    {
        private const int X_And_Y_Are_Equal = 0;
        /// <summary>
        /// These signs match the IComparer contract: a negative result places x before y.
        /// </summary>
        private const int X_Sorts_First = -1;
        private const int Y_Sorts_First = 1;

        /// <summary>
        /// File sort is based on the file timestamp only, newest first.
        /// </summary>
        private readonly IComparer<long> fileTimeComparer = Comparer<long>.Default.Reverse();

        /// <summary>
        /// Initializes a new instance of the <see cref="DataServiceFileComparer"/> class.
        /// </summary>
        public DataServiceFileComparer()
        {
        }

        /// <summary>
        /// Compares two instances of DataServiceFile based on their timestamp attribute
        /// </summary>
        public override int Compare(DataServiceFile x, DataServiceFile y)
        {
            // Checking reference equality first returns 0 for the same instance, which also covers
            // both arguments being null, before any member is read.
            if (object.ReferenceEquals(x, y)) {
                return X_And_Y_Are_Equal;
            }
            else if (x == null) {
                // Nulls sort after every non-null file, so TryTake returns non-null files first.
                return Y_Sorts_First;
            } else if (y == null) {
                return X_Sorts_First;
            }
            else
                return CompareByFileTime(x, y);
        }

        private int CompareByFileTime(DataServiceFile x, DataServiceFile y)
        {
            // The reversed comparer puts larger FileTime values first. For example, 200 sorts
            // before 100 and the result is -1.
            return this.fileTimeComparer.Compare(x.FileTime, y.FileTime);
        }
    }
}
