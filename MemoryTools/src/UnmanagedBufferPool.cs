using System;

using System.Linq;
using System.Collections.Generic;



namespace MemoryTools
{
    public class UnmanagedBufferPool : IDisposable
    {
        private readonly IMemoryAllocator _allocator;

        private readonly object _lockObject = new object();
        private readonly Dictionary<int, HashSet<IntPtr>> _available = new Dictionary<int, HashSet<IntPtr>>();
        private readonly Dictionary<int, HashSet<IntPtr>> _rented = new Dictionary<int, HashSet<IntPtr>>();
        private bool _disposed;

        public UnmanagedBufferPool(IMemoryAllocator allocator)
        {
            _allocator = allocator ?? throw new ArgumentNullException(nameof(allocator));
        }

        private HashSet<IntPtr> EnsureBufferCollection(Dictionary<int, HashSet<IntPtr>> dict, int bufferSize)
        {
            if(!dict.TryGetValue(bufferSize, out var availableCollection))
            {
                availableCollection = new HashSet<IntPtr>();
                dict.Add(bufferSize, availableCollection);
            }

            return availableCollection;

        }

        /// <summary>
        /// Rent an unmanage buffer
        /// </summary>
        /// <param name="bufferSize">the Bytes size of the buffer</param>
        /// <returns>A pointer to the start of the buffer</returns>
        public IntPtr RentBuffer(int bufferSize )
        {
            lock(_lockObject)
            {
                var availableBufferCollection = EnsureBufferCollection(_available, bufferSize);
                var rentedBufferCollection = EnsureBufferCollection(_rented, bufferSize);

                IntPtr ptr;
                if (availableBufferCollection.Count > 0)
                {
                    ptr = availableBufferCollection.First();
                    availableBufferCollection.Remove(ptr);
                }
                else
                {
                    ptr = _allocator.Allocate(bufferSize);
                }

                rentedBufferCollection.Add(ptr);

                return ptr;
            }
        }

        /// <summary>
        /// return the unmanaged memory to the pool
        /// </summary>
        public bool ReturnBuffer(IntPtr ptr, int bufferSize)
        {
            lock(_lockObject)
            {
                if (_disposed)
                {
                    return false;
                }

                var rentedBufferCollection = EnsureBufferCollection(_rented, bufferSize);
                // try find where the point is rented to
                if (!rentedBufferCollection.Contains(ptr))
                {
                    // find the pointer in the rented dict
                    var myKeyValuePair = _rented.FirstOrDefault(kvp => kvp.Value?.Contains(ptr) ?? false);
                    // if we found it otherwise we gonna add the buffer to the available collection
                    if (default(KeyValuePair<int, HashSet<IntPtr>>).Key != myKeyValuePair.Key && myKeyValuePair.Value != null)
                    {
                        rentedBufferCollection = myKeyValuePair.Value;
                        bufferSize = myKeyValuePair.Key;
                    }
                }

                var returnStatus = false;
                // remove the pointer from the rentedBufferCollection
                if (rentedBufferCollection != null)
                {
                    rentedBufferCollection.Remove(ptr);
                    returnStatus = true;
                }

                // add the pointer buffer to the available collection
                var availableBufferCollection = EnsureBufferCollection(_available, bufferSize);
                availableBufferCollection?.Add(ptr);

                return returnStatus;
            }
        }

        public void Dispose()
        {
            lock(_lockObject)
            {
                // release all unmanaged memory allocation
                _available.SelectMany(kvp => kvp.Value).ToList().ForEach(_allocator.Free);
                // free all unmanaged memory being used
                _rented.SelectMany(kvp => kvp.Value).ToList().ForEach(_allocator.Free);
                _available.Clear();
                _rented.Clear();
                _disposed = true;
            }
        }
    }
}
