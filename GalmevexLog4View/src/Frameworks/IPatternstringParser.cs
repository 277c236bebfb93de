using Galmevex.Log4View.Parser;
using Galmevex.Log4View.Utils.Collections;

namespace Galmevex.Log4View.Frameworks
{
    public interface IPatternstringParser
    {
        /// <summary>
        /// The layout patterns of a pattern string, ending with the newline pattern.
        /// </summary>
        LinkedNodeList<LayoutPattern> Parse(string patternString);

        /// <summary>
        /// Whether text written with the pattern string can be split into its fields again.
        /// </summary>
        bool CheckPatternForUniqueness(string patternString);
    }
}
