// Replacement for the COM collection library KFO (Vector, Dictionary) that 021's
// LicenseMgrImpl and microdogNew use: COM-style collections whose indexes start at 1.
// Only the members the code calls exist.
using System.Collections.Generic;

namespace KFO
{
    public class Vector
    {
        private readonly List<object> m_Items = new List<object>();

        public void Add(object item)
        {
            m_Items.Add(item);
        }

        public int Size
        {
            get { return m_Items.Count; }
        }

        /// <summary>下标从 1 开始</summary>
        public object this[int index]
        {
            get { return m_Items[index - 1]; }
            set { m_Items[index - 1] = value; }
        }
    }

    public class Dictionary
    {
    }
}
