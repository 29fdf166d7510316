/*
 * Keeps values in insertion order in an ArrayList while a Hashtable maps each key to that value's
 * list position, so a value can be read by key or by position and enumeration follows the order of
 * adding. Nothing removes single entries, so stored positions stay valid until Clear empties both.
 */
using System;
using System.Collections;

namespace LORVETEC.Data
{
	internal class cSortedList: System.IDisposable
	{
		protected ArrayList m_oArrayList;
		protected Hashtable m_oHashIndex;

		public cSortedList()
		{
			this.m_oArrayList = new ArrayList();
			this.m_oHashIndex = new Hashtable();
		}
		public cSortedList(int capacity)
		{
			this.m_oArrayList = new ArrayList(capacity);
			this.m_oHashIndex = new Hashtable(capacity);
		}
		public void Dispose()
		{
			this.Clear();
		}
		public virtual void Clear()
		{
			this.m_oArrayList.Clear();
			this.m_oHashIndex.Clear();
		}
		public virtual void Add(object key, object value)
		{
			// The key is indexed first, so a duplicate or null key makes Hashtable.Add throw
			// before the value is appended; the stored position is the count before appending,
			// e.g. 0 for the first value.
			this.m_oHashIndex.Add(key, this.m_oArrayList.Count);
			this.m_oArrayList.Add(value);
		}
		public virtual IEnumerator GetEnumerator()
		{
			return this.m_oArrayList.GetEnumerator();
		}
		public int Count
		{
			get
			{
				return this.m_oArrayList.Count;
			}
		}
		public virtual object this[object key]
		{
			get
			{
				// An absent key gives -1 here, which makes the list access throw
				// ArgumentOutOfRangeException.
				return this.m_oArrayList[this.IndexOfKey(key)];
			}
			set
			{
				this.m_oArrayList[this.IndexOfKey(key)] = value;
			}
		}
		public virtual object this[int index]
		{
			get
			{
				return this.m_oArrayList[index];
			}
			set
			{
				this.m_oArrayList[index] = value;
			}
		}
		public virtual void SetByIndex(int index, object value)
		{
			this.m_oArrayList[index] = value;
		}
		public virtual object GetByIndex(int index)
		{
			return this.m_oArrayList[index];
		}
		public virtual object GetByKey(object key)
		{
			return this.m_oArrayList[this.IndexOfKey(key)];
		}
		public virtual int IndexOfKey(object key)
		{
			// An absent key gives -1.
			object oIndex = this.m_oHashIndex[key];
			return oIndex == null ? -1 : (int)oIndex;
		}
		public bool ContainsKey(object key)
		{
			return this.m_oHashIndex.ContainsKey(key);
		}
	}

}
