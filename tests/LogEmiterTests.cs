/*
 * Checks a logging wrapper that sends each call to log4net, NLog or both according to two static
 * flags, and the sample emitters, counter and form built on it. The constructor attaches an
 * in-memory log4net appender to the root of the default repository, replaces NLog's configuration
 * with one memory target and turns both flags on; Dispose detaches both again. Log4net and
 * NLogLines filter the captured events by logger name so each test reads only its own output. Both
 * frameworks and the form's static message counter are shared by the whole process, so the class
 * joins the Database collection, whose tests xUnit runs one after another.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Galmevex.Log4View.LogEmiter;
using Galmevex.Log4View.LogEmiter.FrameworkWrapper;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using NLog.Targets;
using Xunit;

namespace Galmevex.Tests
{
    [Collection("Database")]
    public class LogEmiterTests : IDisposable
    {
        private readonly MemoryAppender _log4net = new MemoryAppender();
        /// <summary>
        /// Fields, split on '|': level name property, NLog level, logger, message, NDC property,
        /// thread context item, global context item and exception message; NLogLines reads the
        /// logger at index 2.
        /// </summary>
        private readonly MemoryTarget _nlog = new MemoryTarget("memory")
        {
            Layout = "${event-properties:LevelName}|${level}|${logger}|${message}|${event-properties:NDC}|${mdc:ThreadProperty}|${gdc:GlobalProperty}|${exception:format=message}"
        };

        public LogEmiterTests()
        {
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();
            hierarchy.Root.AddAppender(_log4net);
            hierarchy.Root.Level = log4net.Core.Level.All;
            // Marking the repository as configured makes log4net deliver events to the appender
            // added in code.
            hierarchy.Configured = true;
            var config = new global::NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(_nlog);
            global::NLog.LogManager.Configuration = config;
            // Each test gets a new instance, so both flags start true even after a test has
            // switched one off.
            LogManager.UseLog4net = LogManager.UseNLog = true;
        }

        public void Dispose()
        {
            ((Hierarchy)log4net.LogManager.GetRepository()).Root.RemoveAppender(_log4net);
            global::NLog.LogManager.Configuration = null;
        }

        private string[] Log4net(string logger)
        {
            // Each line is level, message, then the current thread's NDC stack and the event's NDC
            // property; with no NDC both are empty, which leaves a trailing '|'.
            return _log4net.GetEvents().Where(e => e.LoggerName == logger)
                .Select(e => e.Level.Name + "|" + e.RenderedMessage + "|" + log4net.ThreadContext.Stacks["NDC"] + e.Properties["NDC"]).ToArray();
        }

        private string[] NLogLines(string logger)
        {
            return _nlog.Logs.Where(l => l.Split('|')[2] == logger).ToArray();
        }

        [Fact]
        public void Wrapper_WritesThroughTheFrameworksItsFlagsName()
        {
            var logger = LogManager.GetLogger("Flags");
            // The flags are read on every call, not when the logger is made, so one logger writes
            // to log4net only, then NLog only, then both.
            LogManager.UseNLog = false;
            logger.Info("to log4net {0}", 1);
            LogManager.UseLog4net = false;
            LogManager.UseNLog = true;
            logger.Info("to NLog {0}", 2);
            LogManager.UseLog4net = true;
            logger.Warn("to both", new InvalidOperationException("failed"));
            Assert.Equal(new[] { "INFO|to log4net 1|", "WARN|to both|" }, Log4net("Flags"));
            // NLog receives the level name as the LevelName property and the exception for its
            // exception renderer; the log4net line carries only the message.
            Assert.Equal(new[] { "INFO|Info|Flags|to NLog 2||||", "WARN|Warn|Flags|to both||||failed" }, NLogLines("Flags"));
        }

        [Fact]
        public void CustomLevels_AreRegisteredAndWrittenUnderTheirNames()
        {
            // Level lookup ignores case, Notice already exists, and an unknown name gives null
            // rather than an exception.
            LogManager.AddNewLevel(35000, "AUDIT");
            Assert.Equal(35000, LogManager.GetLevel("audit").Value);
            Assert.Equal("Notice", LogManager.GetLevel("Notice").Name);
            Assert.Null(LogManager.GetLevel("NoSuchLevel"));
            // Intersect keeps the order of AllLogLevels, so this checks the order of the standard
            // levels as well as the new level at the end.
            Assert.Equal(new[] { "Off", "Fatal", "Error", "Warn", "Info", "Debug", "All", "AUDIT" },
                LogManager.AllLogLevels.Select(l => l.Name).Intersect(new[] { "Off", "Fatal", "Error", "Warn", "Info", "Debug", "All", "AUDIT" }));

            var logger = LogManager.GetLogger("Levels");
            logger.Log(GetType(), LogManager.GetLevel("AUDIT"), "audited");
            logger.Log(GetType(), LogManager.GetLevel("Notice"), "noticed");
            Assert.Equal(new[] { "AUDIT|audited|", "NOTICE|noticed|" }, Log4net("Levels"));
            // NLog has no custom levels, so AUDIT is expected at NLog Debug and Notice at Info,
            // each keeping its own name in LevelName.
            Assert.Equal(new[] { "AUDIT|Debug|Levels|audited||||", "Notice|Info|Levels|noticed||||" }, NLogLines("Levels"));
        }

        [Fact]
        public void Contexts_ArriveWithTheMessages()
        {
            GlobalContext.Set("GlobalProperty", "global");
            // A separate thread keeps the thread-context item and NDC push off the test thread's
            // own context.
            var thread = new Thread(() =>
            {
                ThreadContext.Set("ThreadProperty", "in thread");
                using (log4net.NDC.Push("outer"))
                    LogManager.GetLogger("Contexts").Info("with contexts");
            });
            thread.Start();
            thread.Join();
            var log4netEvent = _log4net.GetEvents().Single(e => e.LoggerName == "Contexts");
            // log4net gets the thread, global and NDC values as event properties, and NLog gets
            // them through its mdc, gdc and NDC layout slots.
            Assert.Equal(new object[] { "in thread", "global", "outer" },
                new[] { log4netEvent.Properties["ThreadProperty"], log4netEvent.Properties["GlobalProperty"], log4netEvent.Properties["NDC"] });
            Assert.Equal(new[] { "INFO|Info|Contexts|with contexts|outer|in thread|global|" }, NLogLines("Contexts"));
        }

        [Fact]
        public void Emitters_WriteEachBranchAndCountIt()
        {
            var emitter = new LogEmitter();
            var errorEmitter = new ErrorLogEmitter();
            // MsgCount is static and shared, so only its growth from this starting value is
            // checked.
            var start = LogEmiterForm.MsgCount;
            emitter.Proc1(0);
            emitter.Proc1(80);
            emitter.Proc2(-5);
            emitter.Proc2(200000);
            errorEmitter.Proc2(100);
            errorEmitter.Proc2(125000);
            // About one Proc2 call in 33 also moves the state machine on, which writes and counts one more message.
            var stateChanges = _log4net.GetEvents().Count(e => e.LoggerName == "StateLogger" && e.RenderedMessage.StartsWith("State changed", StringComparison.Ordinal));
            // The six calls add 3, 3, 3, 3, 5 and 4 messages in order, plus one for each state
            // change found in the StateLogger output.
            Assert.Equal(start + 3 + 3 + 3 + 3 + 5 + 4 + stateChanges, LogEmiterForm.MsgCount);

            var messages = _log4net.GetEvents().Where(e => e.LoggerName.StartsWith("galmevex.LogEmiter", StringComparison.Ordinal)
                || e.LoggerName.Contains("GenericClass")).Select(e => e.Level.Name + " " + e.RenderedMessage).ToList();
            Assert.Contains("ERROR Another procedure 'VeryLongComplicatedProcedureName' has already entered the method 'EvenLongerAndMoreComplicatedMethodName'", messages);
            Assert.Contains("INFO Age 80 is over 70", messages);
            Assert.Contains("FATAL Amount < 0", messages);
            Assert.Contains("WARN The payed amount 200000 which was settled today is > 100000", messages);
            Assert.Contains("ERROR Exception in Proc2", messages);
            Assert.Contains("ERROR Amount 125000 is > 120000", messages);
            // Proc2 writes its entry message inside an NDC scope, which reaches the appender as
            // the NDC property.
            Assert.Contains(_log4net.GetEvents(), e => e.RenderedMessage == "Proc2 entered" && (string)e.Properties["NDC"] == "Proc2 NDC");
            // The ErrorLogEmitter exception path writes an NLog line that ends with the
            // exception's message.
            Assert.Contains(_nlog.Logs, l => l.Contains("|Exception in Proc2|") && l.EndsWith("|Amount less than 30000", StringComparison.Ordinal));
        }

        [Fact]
        public void Counter_SendsAtItsRate_UntilStopped()
        {
            var counter = new Counter();
            counter.Run = true;
            Thread.Sleep(300);
            // Setting Run alone sends nothing: with no rate set, no message appears within 300 ms.
            Assert.Empty(Log4net(typeof(Counter).FullName));
            var start = LogEmiterForm.MsgCount;
            // At 100 messages a second for one second, about 100 are expected; the 60 to 140 range
            // allows for timer and scheduling delays.
            counter.SetMessageRate(100);
            Thread.Sleep(1000);
            counter.Run = false;
            Thread.Sleep(100);
            var sent = Log4net(typeof(Counter).FullName).Length;
            Assert.InRange(sent, 60, 140);
            Assert.Equal("INFO|Counter 1|", Log4net(typeof(Counter).FullName)[0]);
            // Each message also adds one to MsgCount, and numbering starts at Counter 1.
            Assert.Equal(start + sent, LogEmiterForm.MsgCount);
            Thread.Sleep(300);
            // After the further pause the count must not grow, which shows that clearing Run stops
            // the sending.
            Assert.Equal(sent, Log4net(typeof(Counter).FullName).Length);
        }

        [Fact]
        public void Form_SendBurst_WritesTheChosenNumberToBothFrameworks()
        {
            using (var form = new LogEmiterForm())
            {
                form.Show();
                ((NumericUpDown)form.Controls.Find("numBurstSize", true).Single()).Value = 3;
                ((Button)form.Controls.Find("btnSendBurst", true).Single()).PerformClick();
                form.Close();
            }
            var expected = new[] { "Sending Burst Message #0", "Sending Burst Message #1", "Sending Burst Message #2" };
            Assert.Equal(expected, Log4net(typeof(LogEmiterForm).FullName).Select(m => m.Split('|')[1]));
            Assert.Equal(expected, NLogLines(typeof(LogEmiterForm).FullName).Select(m => m.Split('|')[3]));
        }
    }
}
