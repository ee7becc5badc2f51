using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Table of the locks held on items of type T, one LockId per lock. The collision strategy
    /// tells whether two items overlap (a lock overlapping a held one is refused); the subset
    /// strategy tells whether an item lies wholly within a held one.
    /// </summary>
    public class LockManager<T>
    {
        private readonly Object m_Sync = new Object();
        private readonly Dictionary<LockId, T> m_Locks = new Dictionary<LockId, T>();
        private readonly Func<T, T, Boolean> m_CollisionDetector;
        private readonly Func<T, T, Boolean> m_SubsetDetector;

        /// <summary>
        /// For single items: an item collides with, and lies within, only an equal item.
        /// </summary>
        public LockManager()
            : this(EqualityStrategy, EqualityStrategy)
        {
        }

        public LockManager(Func<T, T, Boolean> collisionDetector, Func<T, T, Boolean> subsetDetector)
        {
            m_CollisionDetector = collisionDetector;
            m_SubsetDetector = subsetDetector;
        }

        /// <summary>
        /// Two lists collide when they share any element.
        /// </summary>
        public static Boolean ListCollisionDetectorStrategy<E>(List<E> held, List<E> item)
        {
            return held.Intersect(item).Any();
        }

        /// <summary>
        /// A list lies within a held list when every one of its elements is in the held one.
        /// </summary>
        public static Boolean ListSubsetDetectorStrategy<E>(List<E> held, List<E> item)
        {
            return item.All(held.Contains);
        }

        private static Boolean EqualityStrategy(T held, T item)
        {
            return Object.Equals(held, item);
        }

        /// <summary>
        /// Returns a new key, or null when any part of the item is already locked.
        /// </summary>
        public LockId Lock(T item)
        {
            lock (m_Sync)
            {
                if (IsAnyPartLocked(item))
                {
                    return null;
                }

                var key = new LockId();
                m_Locks.Add(key, item);
                return key;
            }
        }

        public Boolean IsAnyPartLocked(T item)
        {
            lock (m_Sync)
            {
                return m_Locks.Values.Any(held => m_CollisionDetector(held, item));
            }
        }

        /// <summary>
        /// True when the key holds a lock that covers the whole item.
        /// </summary>
        public Boolean IsEveryPartLocked(LockId key, T item)
        {
            lock (m_Sync)
            {
                T held;
                return key != null && m_Locks.TryGetValue(key, out held) && m_SubsetDetector(held, item);
            }
        }

        /// <summary>
        /// Releases the key's lock when it covers the item; false for an unknown key or another
        /// item.
        /// </summary>
        public Boolean Unlock(LockId key, T item)
        {
            lock (m_Sync)
            {
                if (!IsEveryPartLocked(key, item))
                {
                    return false;
                }

                return m_Locks.Remove(key);
            }
        }

        /// <summary>
        /// Releases the key's lock whatever it covers (a lock whose holder has gone).
        /// </summary>
        public Boolean Release(LockId key)
        {
            lock (m_Sync)
            {
                return key != null && m_Locks.Remove(key);
            }
        }
    }
}
