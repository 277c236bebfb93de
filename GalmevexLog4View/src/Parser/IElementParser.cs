using Galmevex.Log4View.Message;

namespace Galmevex.Log4View.Parser
{
    /// <summary>
    /// Puts a value read from a log source into the fields of a message.
    /// </summary>
    public interface IElementParser
    {
        void Parse(object content, LogMessage msg);
    }
}
