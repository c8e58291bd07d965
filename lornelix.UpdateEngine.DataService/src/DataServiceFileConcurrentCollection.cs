namespace lornelix.UpdateEngine.DataService
{
    /// <summary>
    /// Defines a thread-safe, ordered collection of DataServiceFile instances 
    /// that supports common producer-consumer operations while preserving sorted order.
    /// </summary>
    public class DataServiceFileConcurrentCollection : ConcurrentSortedCollection<DataServiceFile>
    {
        /// <summary>
        /// This class behaves just like the parent class <see cref="ConcurrentSortedCollection{T}"/> but uses DataServiceFileComparer for sorting.
        /// This ordering is significant since we need to preserve the order of items in the <see cref="ConcurrentSortedCollection{T}"/> at this stage.
        /// </summary>
        public DataServiceFileConcurrentCollection() : base(new DataServiceFileComparer())
        {
        }
    }
}
