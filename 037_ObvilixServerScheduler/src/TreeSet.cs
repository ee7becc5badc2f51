using System;
using System.Collections;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// A list kept sorted by its comparer in which no two items compare equal; First() is the
    /// smallest item.
    /// </summary>
    [Serializable]
    public class TreeSet : ArrayList, ISortedSet
    {
        private IComparer m_Comparer;

        public TreeSet(IComparer comparer)
        {
            m_Comparer = comparer;
        }

        /// <summary>
        /// Inserts the item in order; false when an equal item is already there.
        /// </summary>
        public new bool Add(object obj)
        {
            var index = BinarySearch(obj, m_Comparer);
            if (index >= 0)
            {
                return false;
            }
            Insert(~index, obj);
            return true;
        }

        public bool AddAll(ICollection c)
        {
            var added = false;
            foreach (var item in c)
            {
                added |= Add(item);
            }
            return added;
        }

        public object First()
        {
            return Count > 0 ? this[0] : null;
        }

        public ISortedSet TailSet(object limit)
        {
            var tail = new TreeSet(m_Comparer);
            foreach (var item in this)
            {
                if (m_Comparer.Compare(item, limit) >= 0)
                {
                    tail.Add(item);
                }
            }
            return tail;
        }
    }
}
