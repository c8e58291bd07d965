/*
 * Counts updated rows and reports each increment to an optional callback as the fraction done of
 * the expected total.
 */
namespace LorneLix.Data.DatabaseAccess
{
    /// <summary>
    /// Represents the progress of a table update.
    /// </summary>
    public class ProgressInformation
    {
        private readonly UpdateProgressCallbackEventHandler UpdateProgressEvent;
        private readonly int RowsToUpdate;
        private int RowsUpdated;

        public ProgressInformation(UpdateProgressCallbackEventHandler updateProgressEventHandler, int rowsToUpdate)
        {
            UpdateProgressEvent = updateProgressEventHandler;
            RowsToUpdate = rowsToUpdate;
            RowsUpdated = 0;
        }

        public void IncrementProgress()
        {
            // With no callback, the count is left unchanged.
            if (UpdateProgressEvent != null)
            {
                RowsUpdated++;
                // Casting to float avoids integer truncation, so 3 of 4 rows reports 0.75, not 0.
                UpdateProgressEvent(new UpdateProgressCallbackEventArgs((float)RowsUpdated / RowsToUpdate));
            }
        }
    }
}
