/*
 * Pairs one value with a logger named after the constructed generic type, and writes Info entries
 * that pass that value as the format argument.
 */
namespace Galmevex.Log4View.LogEmiter
{
  class GenericClass<T>
    {
      private readonly T val;
      private readonly FrameworkWrapper.ILogger logger;
      public GenericClass(T src)
      {
        logger = FrameworkWrapper.LogManager.GetLogger(GetType());
        val = src;
      }

      public void Log(string msg)
      {
        logger.Info(msg, val);
      }

      public void LogCallstack()
      {
        logger.Info("Value = {0}", val);
      }
    }
}
