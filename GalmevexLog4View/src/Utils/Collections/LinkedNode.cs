namespace Galmevex.Log4View.Utils.Collections
{
    /// <summary>
    /// An element of a <see cref="LinkedNodeList{T}" /> that knows its successor.
    /// </summary>
    public abstract class LinkedNode<T> where T : LinkedNode<T>
    {
        public T Next { get; internal set; }

        public bool IsLast
        {
            get { return Next == null; }
        }
    }
}
