/*
 * Adds error entries on top of LogEmitter's Proc2: after the base logging, amounts under 30000
 * raise an exception that is caught and logged with a stack trace, and amounts over 120000 log an
 * error.
 */
using System;
using Galmevex.Log4View.LogEmiter.FrameworkWrapper;

namespace Galmevex.Log4View.LogEmiter
{
  class ErrorLogEmitter : LogEmitter
  {
    public ErrorLogEmitter()
    {
      Loggers[0].Info("Ctor of class2 called");
      LogEmiterForm.MsgCount++;
    }

    public override void Proc2(int amount)
    {
      var logger = Loggers[Rand.Next(0, Loggers.Count)];
      try
      {
        base.Proc2(amount);
        if (amount < 30000)
          throw new ApplicationException("Amount less than 30000");
        if (amount > 120000)
        {
          logger.Error("Amount {0} is > 120000", amount);
          LogEmiterForm.MsgCount++;
        }
      }
      catch (Exception ex)
      {
        // This also catches anything thrown by base.Proc2. For example, an amount of 500 writes
        // two error entries and adds 2 to MsgCount.
        logger.Error("Exception in Proc2", ex);
        logger.Error("Stacktrace: {0}", Environment.StackTrace);
        LogEmiterForm.MsgCount +=2;
      }
    }
  }
}
