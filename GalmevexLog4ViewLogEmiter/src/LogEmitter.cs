/*
 * Writes a varied stream of log entries through a fixed list of named loggers. The constructor
 * registers the loggers and then logs test messages with non-ASCII characters, tabs, a nested
 * exception and a long multi-line text. Proc1 and Proc2 each pick a logger at random and choose
 * the level and message from their numeric argument. Every path adds to the shared
 * LogEmiterForm.MsgCount, and Proc2 sometimes advances a private StateMachine.
 */
using System;
using System.Collections.Generic;
using Galmevex.Log4View.LogEmiter.FrameworkWrapper;

namespace Galmevex.Log4View.LogEmiter
{
  class LogEmitter
  {
    #region Set sql statement

    /// <summary>
    /// This T-SQL text is only written as a log message in the constructor, which gives one long
    /// entry with many line breaks; nothing here runs it against a database.
    /// </summary>
    const string SqlStatement =
      @"USE [localdb]
GO

SET ANSI_NULLS ON
GO

SET QUOTED_IDENTIFIER ON
GO

CREATE TABLE [dbo].[Log](
    [Id] [int] IDENTITY(1,1) NOT NULL,
    [Date] [datetime] NOT NULL,
    [Level] [nvarchar](50) NULL,
    [Thread] [nvarchar](255) NULL,
    [Logger] [nvarchar](4000) NULL,
    [Message] [nvarchar](max) NULL,
    [Exception] [nvarchar](max) NULL,
    [Domain] [nvarchar](255) NULL,
    [User] [nvarchar](255) NULL,
    [Host] [nvarchar](255) NULL,
    [Class] [nvarchar](4000) NULL,
    [Method] [nvarchar](255) NULL,
    [File] [nvarchar](255) NULL,
    [Line] [int] NULL,
 CONSTRAINT [PK_TestLog] PRIMARY KEY CLUSTERED ( [Id] ASC ) 
  WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]) ON [PRIMARY]

GO";

    #endregion

    /// <summary>
    /// Order matters: index 0 is the root "galmevex.LogEmiter" logger, used for constructor messages
    /// here and in derived classes.
    /// </summary>
    protected readonly List<ILogger> Loggers = new List<ILogger>();
    /// <summary>
    /// Advanced only from Proc2, on about three calls in a hundred.
    /// </summary>
    private readonly StateMachine _statemachine = new StateMachine();

    protected readonly Random Rand;

    public LogEmitter()
    {
      // Registration order sets the indexes. The random pick in Proc1 and Proc2 treats all entries
      // alike, so adding or removing a line only changes the pool it draws from.
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Main"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Umlaut\u00c4"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Main.BusinessLogic"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Main.ControlFlow"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Main.Reporting"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Main.Initialization"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Executor"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Executor.Synchronous"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Executor.Async"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.HelperClass"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.HelperClass.Collections"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.HelperClass.Output"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.HelperClass.Controls"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.HelperClass.Network"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.RawInspector"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.RawInspector.Processes"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.RawInspector.Handles"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.File"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.File.Raw"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.File.Buffered"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.DB"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.DB.SQLServer"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.DB.SQLServer.2000"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.DB.SQLServer.2005"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.DB.Oracle"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.DB.Oracle.7"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.DB.Oracle.8"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.DB.DB2"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.DB.Informix"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Storage.Network"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Calculator"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Calculator.Euclid"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Calculator.Cartesian"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Calculator.Tensor"));
      Loggers.Add(LogManager.GetLogger("galmevex.LogEmiter.Calculator.Hyperbolic"));

      Loggers[0].Info("Ctor of class1 called");
      Loggers[0].Info("Umlaut-Test Umlaut Ae=\u00c4");
      Loggers[0].Info("Accent-Test E Accent Aigu = \u00e9");
      Loggers[0].Info("Accent-Test E Accent Grave = \u00e8");
      Loggers[0].Info("Accent-Test E Accent Circumflex = \u00ea");
      Loggers[0].Info("\tMessage with leading TAB");
      Loggers[0].Info("\t\tMessage with two leading TABs");
      Loggers[0].Info("\t\t\tMessage with three leading TABs");
      Loggers[0].Info("Message with Exception", new Exception("Outer Exception", new Exception("Inner Exception")));
      Loggers[0].Info(SqlStatement);
      // Counts one message for the whole constructor. ErrorLogEmitter's constructor runs after
      // this one and adds one more.
      LogEmiterForm.MsgCount++;
      Rand = new Random();
    }

    public void Proc1(int age)
    {
      // Random.Next excludes its upper bound, so the index always falls within 0 to Count-1,
      // whatever the number of registered loggers.
      var logger = Loggers[Rand.Next(0, Loggers.Count)];
      logger.Debug("Proc1 entered");
      LogEmiterForm.MsgCount++;
      // For example, age 0 logs an error, 71 logs through a GenericClass<decimal> logger, and 30
      // logs Info on the chosen logger.
      if (age == 0)
        logger.Error("Another procedure 'VeryLongComplicatedProcedureName' has already entered the method 'EvenLongerAndMoreComplicatedMethodName'");
      else if (age > 70)
      {
        // The int converts implicitly to decimal. This entry goes to a logger named after the
        // GenericClass type, not to the randomly chosen one.
        var genericClass = new GenericClass<decimal>(age);
        genericClass.Log("Age {0} is over 70");
      }
      else
        logger.Info("Age {0} processed", age);
      LogEmiterForm.MsgCount++;
      logger.Debug("Proc1 left 0");
      logger.Debug("Proc1 left 1");
      // Together with the increments above, each Proc1 call adds 3 to MsgCount, whichever branch
      // ran.
      LogEmiterForm.MsgCount++;
    }

    /// <summary>
    /// ErrorLogEmitter overrides this method and calls it first, so its extra checks come after
    /// these entries.
    /// </summary>
    public virtual void Proc2(int amount)
    {
      // Every entry written inside the using block carries the pushed NDC context, which is popped
      // on dispose even if logging throws.
      using (log4net.NDC.Push("Proc2 NDC"))
      {
        // This pick is independent of any logger an override chooses, so base and derived entries
        // may land on different loggers.
        var logger = Loggers[Rand.Next(0, Loggers.Count)];
        logger.Debug("Proc2 entered");
        // For example, -5 logs Fatal, 150000 logs Warn and 500 logs Info; exactly 100000 takes the
        // Info branch.
        if (amount < 0)
          logger.Fatal("Amount < 0");
        else if (amount > 100000)
          logger.Warn("The payed amount {0} which was settled today is > 100000", amount);
        else
          logger.Info("Amount {0} processed", amount);
        logger.Debug("Proc2 left");
        LogEmiterForm.MsgCount +=3;
        // Next(100) yields 0 to 99, so only 97, 98 and 99 advance the state machine, about 3
        // percent of calls.
        if (Rand.Next(100) > 96)
          _statemachine.SetNextState();
      }
    }
  }
}
