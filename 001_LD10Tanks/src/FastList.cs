/*
 * Growable list over a plain array that exposes that array through RawList; Clear and CopyFrom
 * reuse the array instead of allocating when it is large enough.
 */
using Microsoft.Xna.Framework;
using System;

namespace LD10Tanks
{
    public class FastList<T>
    {
        private T[] m_list;
        private int m_size;

        public T[] RawList
        {
            get
            {
                return m_list;
            }
        }
        public int Count
        {
            get
            {
                return m_size;
            }
        }
        public T this[int idx]
        {
            // The indexer works on the backing array directly, so callers must keep idx below
            // Count themselves.
            get
            {
                return m_list[idx];
            }
            set
            {
                m_list[idx] = value;
            }
        }

        public FastList() : this(16) { }
        public FastList(int capacity)
        {
            m_list = new T[capacity];
        }
        public void Clear()
        {
            m_size = 0;
        }
        public void Add(T val)
        {
            if (m_size >= m_list.Length)
            {
                // A full 16-slot array grows to (16 + 16) * 2 = 64 slots, and the +16 also lets a
                // zero-capacity list grow. The array is replaced, so a RawList reference taken
                // earlier does not see new items.
                int size = (m_list.Length + 16) * 2;
                T[] vtx = new T[size];
                Array.Copy(m_list, vtx, m_list.Length);
                m_list = vtx;
            }

            m_list[m_size++] = val;
        }
        public void CopyFrom(FastList<T> lst)
        {
            if (m_list.Length < lst.m_size)
            {
                // A new array is allocated only when the current one is too small, and it is sized
                // exactly to the source count.
                m_list = new T[lst.m_size];
            }
            Array.Copy(lst.m_list, m_list, lst.m_size);
            m_size = lst.m_size;
        }
        public T[] ToArray()
        {
            T[] t = new T[m_size];
            Array.Copy(m_list, t, m_size);
            return t;
        }
    }
}
