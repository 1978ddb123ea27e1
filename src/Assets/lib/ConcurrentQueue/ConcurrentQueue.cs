using System;
using System.Collections.Generic;

namespace Assets.lib.ConcurrentQueue
{
	/// <summary>
	/// A first-in first-out queue whose every call holds its lock, so several threads can share it.
	/// </summary>
	public class ConcurrentQueue<T>
	{
		private LinkedList<T> items = new LinkedList<T>();

		public int Count
		{
			get{lock(items) return items.Count;}
		}

		public void Enqueue(T item)
		{
			lock(items) items.AddLast(item);
		}

		public T Dequeue()
		{
			lock(items)
			{
				if(items.Count == 0) throw new InvalidOperationException("Queue empty");
				T item = items.First.Value;
				items.RemoveFirst();
				return item;
			}
		}

		/// <summary>
		/// The item enqueued last; the queue must not be empty.
		/// </summary>
		public T Last()
		{
			lock(items) return items.Last.Value;
		}

		public void Clear()
		{
			lock(items) items.Clear();
		}

		public T[] CopyToArray()
		{
			lock(items)
			{
				T[] array = new T[items.Count];
				items.CopyTo(array, 0);
				return array;
			}
		}

		public int CountWhere(Func<T, bool> predicate)
		{
			lock(items)
			{
				int count = 0;
				foreach(T item in items)
				{
					if(predicate(item)) count++;
				}
				return count;
			}
		}
	}
}
