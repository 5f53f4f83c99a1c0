/*
 * Keeps one live video source per name, building it on first request through the derived class's
 * CreateLiveVideoSource and returning that same instance on later requests. Lookup and creation
 * share one lock, so concurrent callers asking for a name get a single instance. Dispose sets a
 * flag that makes later requests return default, then disposes and removes each cached source.
 */
using System.Collections.Generic;
using System.Linq;

namespace LiveVideoProvider
{
    public abstract class LiveVideoSourceProviderBase<T> : ILiveVideoSourceProvider<T>
        where T : ILiveVideoSource
    {
        private readonly Dictionary<string, ILiveVideoSource> _dict = new Dictionary<string, ILiveVideoSource>();
        private readonly object _dictLockObject = new object();

        public abstract string[] LiveVideoSources { get; }

        protected abstract T CreateLiveVideoSource(string sourceName, int forceInputPinIndex = -1);

        public T GetLiveVideoSource(string sourceName, int forceInputPinIndex = -1)
        {
            // Stays default when sourceName is null or disposal has begun, so callers must handle
            // an empty result.
            T res = default(T);
            if (sourceName != null)
            {
                if (!_isDisposing)
                {
                    lock (_dictLockObject)
                    {
                        if (!_dict.TryGetValue(sourceName, out ILiveVideoSource liveVideoSource))
                        {
                            // Creating inside the lock stops two threads from each building a
                            // source for the same name.
                            liveVideoSource = CreateLiveVideoSource(sourceName, forceInputPinIndex);
                            _dict.Add(sourceName, liveVideoSource);
                        }
                        // Sources are stored as ILiveVideoSource, so the cached value is cast back
                        // to T.
                        res = (T)liveVideoSource;
                    }
                }
            }

            return res;
        }

        private bool _isDisposing;

        public void Dispose()
        {
            _isDisposing = true;
            var keys = _dict.Keys.ToList();
            lock (_dictLockObject)
            {
                foreach (var liveVideoSourceKey in keys)
                {
                    if (_dict.TryGetValue(liveVideoSourceKey, out var ilvs))
                    {
                        ilvs.Dispose();
                        _dict.Remove(liveVideoSourceKey);
                    }
                }
            }
        }
    }
}
