// Stand-in for the Spine runtime (namespace Spine): a plain list whose backing array is
// public, as the runtime's collections are. Only the members the game calls; timelines are
// not applied to bones anywhere in this stand-in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[4];
        public int Count;

        public void Add(T item)
        {
            if (Count == Items.Length)
                Array.Resize(ref Items, Items.Length * 2);
            Items[Count++] = item;
        }

        public ExposedList<T> FindAll(Predicate<T> match)
        {
            ExposedList<T> result = new ExposedList<T>();
            for (int i = 0; i < Count; i++)
            {
                if (match(Items[i]))
                    result.Add(Items[i]);
            }
            return result;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return Items[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
