namespace Galmevex.Log4View.Table
{
    /// <summary>
    /// The viewer's message list; a receiver never hands it more messages than it holds.
    /// </summary>
    public static class MessageList
    {
        public const int MaxSize = 1000000;
    }
}
