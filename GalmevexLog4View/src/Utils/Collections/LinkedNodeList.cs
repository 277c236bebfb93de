/*
 * A singly linked list whose nodes hold their own Next link. AddLast appends in constant time by
 * keeping the tail, and enumeration follows Next from First.
 */
using System.Collections;
using System.Collections.Generic;

namespace Galmevex.Log4View.Utils.Collections
{
    public class LinkedNodeList<T> : IEnumerable<T> where T : LinkedNode<T>
    {
        private T _last;

        public T First { get; private set; }

        public int Count { get; private set; }

        public void AddLast(T node)
        {
            if (_last == null)
                First = node;
            else
                _last.Next = node;
            _last = node;
            Count++;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Next is read as the walk goes, so a node appended meanwhile is still reached.
            for (var node = First; node != null; node = node.Next)
                yield return node;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
