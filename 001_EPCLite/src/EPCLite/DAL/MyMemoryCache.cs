/*
 * Keeps objects in memory under string keys, each with an absolute expiry time fixed when it is
 * set. A read treats an entry whose expiry has passed as missing and removes it, and a timer
 * sweeps all expired entries every five minutes. Stale entries therefore remain until one of these
 * happens. The store is a ConcurrentDictionary, and an atomic flag keeps timer sweeps from
 * overlapping. After Dispose the timer stops, the store is emptied, and Set, TryGetValue, Get,
 * Remove and Clear throw ObjectDisposedException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace EPCLite.DAL
{
    public class MyMemoryCache : IDisposable
    {
        private readonly ConcurrentDictionary<string, CacheItem> _store = new ConcurrentDictionary<string, CacheItem>();
		private readonly TimeSpan _evictionPeriod = TimeSpan.FromMinutes(5);
		private readonly Timer _evictionTimer;
		/// <summary>
		/// Holds 1 while a sweep runs; a timer tick that arrives during a slow sweep sees 1 and
		/// returns at once.
		/// </summary>
		private int _isEvicting;
		private bool _disposed;

        public MyMemoryCache()
        {
			// The first sweep runs five minutes after construction, then one runs every five
			// minutes.
			_evictionTimer = new Timer(EvictCallback, null, _evictionPeriod, _evictionPeriod);
        }

        private static MyMemoryCache _default = new MyMemoryCache();
        public static MyMemoryCache Default
        {
            get { return _default; }
        }

        public void Set(string key, object value, TimeSpan ttl)
		{
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

			ThrowIfDisposed();

			var now = DateTimeOffset.UtcNow;
            // A zero or negative ttl makes the entry expire immediately, because IsExpired uses
            // <=, so the next read misses and removes it; a 30-second ttl gives an expiry 30
            // seconds from now.
            var expiration = ttl <= TimeSpan.Zero ? now : now + ttl;
			var item = new CacheItem(value, expiration);
			// Any existing entry for the key is replaced outright, which also resets its expiry.
			_store.AddOrUpdate(key, item, (k, old) => item);
        }

        public bool TryGetValue(string key, out object value)
		{
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            ThrowIfDisposed();

			value = null;
			if (!_store.TryGetValue(key, out var item))
			{
				return false;
			}

			var now = DateTimeOffset.UtcNow;
			if (item.IsExpired(now))
			{
				// An expired entry is removed the first time it is read, unless a new value has
				// replaced it meanwhile.
				((ICollection<KeyValuePair<string, CacheItem>>)_store).Remove(new KeyValuePair<string, CacheItem>(key, item));
				return false;
			}

			value = item.Value;
			return true;
        }

        public object Get(string key)
        {
            object value;
            // Returns null both for a missing or expired key and for a stored null, so use
            // TryGetValue to tell them apart.
            TryGetValue(key, out value);
            return value;
        }

        public bool Remove(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            ThrowIfDisposed();

            return _store.TryRemove(key, out var _);
        }

        public void Clear()
        {
            ThrowIfDisposed();

            _store.Clear();
        }

        /// <summary>
        /// Includes expired entries not yet read or swept, and still works after Dispose.
        /// </summary>
        public int Count => _store.Count;

		private void EvictCallback(object state)
		{
			if (Interlocked.Exchange(ref _isEvicting, 1) == 1)
			{
				return;
			}

			try
			{
				var now = DateTimeOffset.UtcNow;
				foreach (var pair in _store)
				{
					// Removing the exact key/value pair means an entry replaced by Set after the
					// enumeration read it survives the sweep.
					if (pair.Value.IsExpired(now))
					{
						((ICollection<KeyValuePair<string, CacheItem>>)_store).Remove(pair);
					}
				}
			}
			finally
			{
				Interlocked.Exchange(ref _isEvicting, 0);
			}
		}

		private void ThrowIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(nameof(MyMemoryCache));
			}
		}

		class CacheItem
		{
			public object Value { get; }
			public DateTimeOffset Expiration { get; }
			public CacheItem(object value, DateTimeOffset expiration)
			{
				Value = value;
				Expiration = expiration;
			}
			public bool IsExpired(DateTimeOffset now)
			{
				return Expiration <= now;
			}
		}
        
		#region IDisposable Support
		public void Dispose()
		{
			if (_disposed) return;

			_disposed = true;
			_evictionTimer?.Dispose();
			_store.Clear();
		}
		#endregion
    }
}
