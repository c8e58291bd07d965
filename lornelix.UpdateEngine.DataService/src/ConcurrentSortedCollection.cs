using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace lornelix.UpdateEngine.DataService
{
    /// <summary>
    /// Provides a thread-safe, ordered collection supporting common producer-consumer operations while preserving sorted order.
    /// </summary>
    /// <typeparam name="T">The type of elements in the collection. Must implement <see cref="IComparable{T}"/>.</typeparam>
    public class ConcurrentSortedCollection<T> : System.Collections.Concurrent.IProducerConsumerCollection<T>
    {
        #region instance member variables
        /// <summary>
        /// An <see cref="IComparer{T}"/> to use for ordering elements in <see cref="m_orderedList"/>.
        /// </summary>
        private IComparer<T> m_comparer;

        /// <summary>
        /// A list of <see cref="T"/> kept in sorted order as specified by <see cref="m_comparer"/> at the point of insertion.
        /// </summary>
        private List<T> m_orderedList;

        /// <summary>
        /// Provides a locking mechanism for this instance.
        /// </summary>
        private object m_lockObject = new object();
        #endregion
        #region public constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentSortedCollection{T}"/> class. 
        /// Elements will be sorted using the default <see cref="IComparer{T}"/> implementation invoked by 
        /// the sorting method.
        /// </summary>
        public ConcurrentSortedCollection() : this(Comparer<T>.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentSortedCollection{T}"/> class containing elements 
        /// copied from the specified collection. 
        /// Elements will be sorted using the default <see cref="IComparer{T}"/> implementation invoked by 
        /// the sorting method.
        /// </summary>
        /// <param name="collection">Collection from which to copy existing collection entries.</param>
        public ConcurrentSortedCollection(IEnumerable<T> collection)
            : this(collection, Comparer<T>.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentSortedCollection{T}"/> class which will
        /// use the given comparer to sort elements added to the collection on insertion..
        /// </summary>
        /// <param name="comparer">Comparer by which to order elements when they are added to the collection.</param>
        public ConcurrentSortedCollection(IComparer<T> comparer)
        {
            this.m_orderedList = new List<T>();
            // Comparer is stored as given and used by every later insert. Replacing it after items
            // exist would break the sorted order that BinarySearch depends on.
            this.m_comparer = comparer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentSortedCollection{T}"/> class containing
        /// elements copied from the specified collection and which will use the given comparer to
        /// sort elements added to the collection on insertion.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="comparer"></param>
        public ConcurrentSortedCollection(IEnumerable<T> collection, IComparer<T> comparer)
        {
            this.m_orderedList = new List<T>(collection);
            this.m_comparer = comparer;

            // Only this constructor sorts its initial contents. TryAdd's binary search assumes the
            // list is already sorted by m_comparer.
            this.m_orderedList.Sort(this.m_comparer);

        }
        #endregion

        #region IProducerConsumerCollection<T>
        public void CopyTo(T[] array, int index)
        {
            lock (this.m_lockObject)
            {
                // Throws if the array is too short for the current Count starting at index.
                // Nothing is copied in that case.
                this.m_orderedList.CopyTo(array, index);
            }
        }

        /// <summary>
        /// Copies the elements stored in <see cref="T:System.Collections.Generic.IEnumerable`1"/> to a new array.
        /// </summary>
        public T[] ToArray()
        {
            T[] result = null;

            lock (this.m_lockObject)
            {
                // The snapshot is taken under the lock, so it is in sorted order and holds every
                // element present at that moment.
                result = this.m_orderedList.ToArray();
            }
            return result;
        }


        /// <summary>
        /// Tries to add an object to the concurrent collection.
        /// </summary>
        /// <returns>
        /// true if <paramref name="item"/> was added to the collection; false, if the object could not be added to the collection.
        /// </returns>
        /// <param name="item">The object to add to the concurrent collection.</param>
        public bool TryAdd(T item)
        {
            lock (this.m_lockObject)
            {
                // BinarySearch returns the index of a match when the comparer reports equality, or
                // the bitwise complement of the first larger element's index when it does not.
                // Inserting there keeps the list sorted, which TryTake relies on to take the first
                // element.
                int index = this.m_orderedList.BinarySearch(item, this.m_comparer);

                // With several equal elements the match may be any one of them, so equal items end
                // up in no guaranteed relative order. For this collection's file ordering, two
                // files with the same timestamp can come out in either order.
                if (index >= 0)
                {
                    // Binary search finds an item if it matches under the comparer.
                    // To stay consistent with the Hash/List type behaviour whereby duplicates are allowed we resolve this
                    // by inserting the item at the returned index.
                    this.m_orderedList.Insert(index, item);
                }
                else
                {
                    // Use bitwise COMPLEMENT operator to get index of next closest item in collection.
                    this.m_orderedList.Insert(~index, item);
                }

                // Insertion never fails and duplicates are never rejected, so TryAdd always
                // returns true.
                return true;
            }
        }

        /// <summary>
        /// Manages attempts to remove and return an object from the concurrent collection.
        /// </summary>
        /// <returns>
        /// true if an object was removed and returned from the concurrent collection successfully; otherwise, false.
        /// </returns>
        /// <param name="item">When this method returns, if the operation was successful, <paramref name="item"/> contains the object 
        /// removed. If no object was available to be removed, the value is unspecified.</param>
        public bool TryTake(out T item)
        {
            lock (this.m_lockObject)
            {
                if (this.m_orderedList.Count > 0)
                {
                    // Index 0 holds the element that sorts first under the comparer. With
                    // DataServiceFileComparer that is the newest file. RemoveAt(0) shifts every
                    // remaining element down one place, so each take costs time proportional to
                    // Count.
                    item = (T)this.m_orderedList[0];
                    this.m_orderedList.RemoveAt(0);
                    return true;
                }
                else
                {
                    // An empty collection is not an error here. The caller receives false and
                    // default(T), which is null for reference types.
                    item = default(T);
                    return false;
                }
            }
        }


        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// In this implementation, a copy of the collection is taken in a lock-safe manner, then enumerated. This is to preserve the synchronized nature
        /// of the collection. This enables the contents to be correctly enumerated regardless of changes.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            List<T> clonedList = null;
            lock (this.m_lockObject)
            {
                // The copy is made under the lock and then enumerated outside it. Adds and takes
                // made during the enumeration are not seen, and they cannot invalidate the
                // enumerator.
                clonedList = m_orderedList.ToList<T>();
            }

            return clonedList.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Gets a value indicating whether access to the collection is synchronized (thread safe).
        /// </summary>
        /// <returns>true in all cases</returns>
        public bool IsSynchronized { get { return true; } }

        /// <summary>
        /// Get a value indicating the object to lock on to gain exclusive access to the state of the collection.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                // Callers that lock on SyncRoot share the lock used by every locked member.
                // Holding it across several calls therefore makes those calls one atomic step.
                return this.m_lockObject;
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        /// <returns>The number of elements contained in the collection.</returns>
        public int Count
        {
            get
            {
                // This read takes no lock, so the value can be out of date by the time the caller
                // uses it. Do not check Count and then call TryTake expecting an item to be there;
                // use TryTake's return value instead.
                return this.m_orderedList.Count;
            }
        }

        /// <summary>
        /// Copies the elements of the collection to an <see cref="T:System.Array"/>, starting at the specified array index.
        /// </summary>
        /// <param name="array">
        /// The Array that is the destination of the elements copied from this collection. 
        /// The array must have zero-based indexing.
        /// </param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        public void CopyTo(Array array, int index)
        {
            lock (this.m_lockObject)
            {
                ICollection orderedCollection = this.m_orderedList;
                // The non-generic ICollection.CopyTo accepts any one-dimensional Array and throws
                // if the element type does not match T.
                orderedCollection.CopyTo(array, index);
            }
        }
        #endregion
    }
}
