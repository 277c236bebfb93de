/*
 * Tests the NLog framework plug-in and the log4net framework beside it: discovery through MEF and
 * the LoggingFrameworks lookup, reading nlog.config and app.config files into appender nodes,
 * macro resolution in paths, mapping of SQL insert parameters to column names, and parsing of both
 * frameworks' layout patterns. Input files come from a data folder next to the test assembly,
 * reached through Data. Expected values that depend on the clock, the user profile or environment
 * variables are computed at run time, so the assertions hold on any machine.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Galmevex.Log4View;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.NLog;
using Galmevex.Log4View.NLog.Macros;
using Galmevex.Log4View.Parser;
using log4net.Appender;
using Xunit;

namespace Galmevex.Tests
{
    public class NLogFrameworkTests
    {
        internal static string Data(string file)
        {
            // Built from the application base directory rather than the current directory, so
            // tests that move the current directory do not affect it.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file);
        }

        [Fact]
        public void Mef_FindsNLogFramework()
        {
            // The catalog holds only the plug-in assembly, and Single requires it to export
            // exactly one ILoggingFramework.
            var container = new CompositionContainer(new AssemblyCatalog(typeof(NLogFramework).Assembly));
            Assert.IsType<NLogFramework>(container.GetExportedValues<ILoggingFramework>().Single());
            Assert.IsType<NLogFramework>(LoggingFrameworks.Get("NLog"));
            Assert.IsType<Log4NetFramework>(LoggingFrameworks.Get("log4net"));
        }

        [Fact]
        public void CreateConfiguration_ListsTargets()
        {
            var config = new NLogFramework().CreateConfiguration(Data("nlog.config"));
            // Targets are keyed by name and must appear in file order.
            Assert.Equal(new[] { "db", "file", "plain", "udp", "tcp", "badport", "console" }, config.Appenders.Keys);

            var db = Assert.IsType<DbTargetNode>(config.Appenders["db"]);
            Assert.Equal("MySql.Data.MySqlClient", db.DatabaseProvider);
            Assert.Equal("Server=localhost;Database=logs;Uid=logview;Pwd=logview", db.ConnectionString);
            // Every database parameter is parsed as plain text whatever its layout; the fifth
            // keeps its exception layout as its conversion pattern.
            Assert.Equal(new[] { "Date", "Level", "Logger", "Message", "Exception" }, db.Parameters.Select(p => p.Name));
            Assert.All(db.Parameters, p => Assert.Equal(ParserType.Text, p.ParserType));
            Assert.Equal("${exception:format=tostring}", db.Parameters[4].ConversionPattern);

            var file = Assert.IsType<FileTargetNode>(config.Appenders["file"]);
            // The expected path appends today's date to the base directory with forward slashes,
            // so macros in file names must be resolved when the configuration is read.
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "/logs/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log", file.Filename);
            Assert.True(file.IsRolling);
            // The archive name must resolve a special-folder macro and a year-and-month date
            // macro.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "archive")
                + DateTime.Now.ToString("/yyyy/MM") + ".log", file.ArchiveFilename);
            Assert.Equal("${date:format=HH:mm:ss} [${level}] ${message}", file.Layout.ConversionPattern);
            var plain = (FileTargetNode)config.Appenders["plain"];
            Assert.False(plain.IsRolling);
            // An unset HOME variable gives null, so the expected name is then just /app.log; the
            // archive pattern stays literal.
            Assert.Equal(Environment.GetEnvironmentVariable("HOME") + "/app.log", plain.Filename);
            Assert.Equal("app.log.*", plain.ArchiveFilename);

            var udp = Assert.IsType<NetworkTargetNode>(config.Appenders["udp"]);
            // Order of values: protocol, host, port, whether Log4View can configure the target,
            // maximum message size, newline flag and the layout's parser type.
            Assert.Equal(new object[] { ProtocolType.Udp, "localhost", 7071, true, 1000, true, ParserType.LogEvent },
                new object[] { udp.Protocol, udp.Address, udp.Port, udp.IsConfigurableByLog4View, udp.MaxMessageSize, udp.NewLine, udp.Layout.ParserType });
            var tcp = (NetworkTargetNode)config.Appenders["tcp"];
            Assert.Equal(new object[] { ProtocolType.Tcp, 4505, false, ParserType.LogEvent },
                new object[] { tcp.Protocol, tcp.Port, tcp.IsConfigurableByLog4View, tcp.Layout.ParserType });
            // A target with an unusable port still becomes a node, with port 0.
            Assert.Equal(0, ((NetworkTargetNode)config.Appenders["badport"]).Port);

            // A target with no specialised node falls back to the plain AppenderNode type itself.
            Assert.Equal(typeof(AppenderNode), config.Appenders["console"].GetType());
        }

        [Fact]
        public void CreateConfiguration_FindsNLogInAppConfig_AndRejectsOtherFiles()
        {
            var framework = new NLogFramework();
            Assert.Equal("app.log", ((FileTargetNode)framework.CreateConfiguration(Data("app.config")).Appenders["file"]).Filename);
            // CreateConfiguration returns null, not an exception, for a file without targets, a
            // log4net file and a missing file.
            Assert.Null(framework.CreateConfiguration(Data("notargets.config")));
            Assert.Null(framework.CreateConfiguration(Data("log4net.config")));
            Assert.Null(framework.CreateConfiguration(Data("missing.config")));
        }

        [Fact]
        public void Macros_ResolveArguments_AndLeaveUnknownFolders()
        {
            var day = DateTime.Now.ToString("yyyy-MM-dd");
            // Every occurrence of a macro is replaced, not just the first.
            Assert.Equal(day + "/app-" + day + ".log", Macro.Resolve("${date:format=yyyy-MM-dd}/app-${date:format=yyyy-MM-dd}.log"));
            // Macros that cannot be resolved, an unknown special folder or an environment macro
            // with no variable name, stay in the text unchanged.
            Assert.Equal("${specialfolder:folder=NoSuchFolder}/x.log", Macro.Resolve("${specialfolder:folder=NoSuchFolder}/x.log"));
            Assert.Equal("${environment}/x", Macro.Resolve("${environment}/x"));
        }

        [Fact]
        public void ParameterMapping_WithoutColumnList_UsesParameterNames()
        {
            // Without a column list the column name is the parameter name without its @.
            var mapping = new ParameterMapping("INSERT INTO Log VALUES (@time, @message)");
            Assert.Equal("message", mapping.GetName("@message", 1));
            var mapped = new ParameterMapping("insert into Log ([When], Msg) values (@time, @msg)");
            // With a column list a known parameter maps to the column in its position, brackets
            // removed; an unknown parameter falls back to the column at the given index.
            Assert.Equal("Msg", mapped.GetName("@msg", 0));
            Assert.Equal("When", mapped.GetName("@other", 0));
        }

        [Fact]
        public void NLogPatterns_ParseWithPrefixes_AndCheckUniqueness()
        {
            var parser = new NLogFramework().PatternstringParser;
            // Each item prints as its literal prefix and field; an unknown renderer is dropped
            // together with the text before it, and a final Newline item reporting IsEOL is added.
            var patterns = parser.Parse("${date:format=yyyy-MM-dd} [${level}] ${unknown} ${mdc:item=user} ${message}").ToList();
            Assert.Equal(new[] { "Date{yyyy-MM-dd}", " [Level", " MappedContext{user}", " Message", "Newline" }, patterns.Select(p => p.ToString()));
            Assert.True(patterns.Last().IsEOL);
            // Escaped colons inside a date format are unescaped.
            Assert.Equal("Date{HH:mm:ss}", parser.Parse(@"${date:format=HH\:mm\:ss} ${message}").First.ToString());

            // Date, level and message together pass; date and message alone, or an empty pattern,
            // do not.
            Assert.True(parser.CheckPatternForUniqueness("${date} [${level}] ${message}"));
            Assert.False(parser.CheckPatternForUniqueness("${date} ${message}"));
            Assert.False(parser.CheckPatternForUniqueness(""));
        }

        [Fact]
        public void Log4NetPatterns_ParseWithPrefixes_AndCheckUniqueness()
        {
            var parser = LoggingFrameworks.Get("log4net").PatternstringParser;
            var patterns = parser.Parse("%date [%thread] %-5level %logger - %message%newline").ToList();
            // Padding such as -5 is dropped, thread maps to ThreadName, and the text between
            // fields becomes the next field's prefix.
            Assert.Equal(new[] { "Date", " [ThreadName", "] Level", " Logger", " - Message", "Newline" }, patterns.Select(p => p.ToString()));
            Assert.Equal("MappedContext{log4net:HostName}", parser.Parse("%property{log4net:HostName}").First.ToString());
            // A double percent sign gives a literal percent in the next prefix, %p stands for
            // level, and an unknown conversion is dropped.
            Assert.Equal(new[] { "100% Level", "Newline" }, parser.Parse("100%% %p %unknown").Select(p => p.ToString()));

            Assert.True(parser.CheckPatternForUniqueness("%date [%thread] %-5level %logger - %message%newline"));
            Assert.False(parser.CheckPatternForUniqueness("%date %message"));
        }

        [Fact]
        public void Log4NetConfiguration_ReadsAppenders()
        {
            var config = LoggingFrameworks.Get("log4net").CreateConfiguration(Data("log4net.config"));
            Assert.Equal(new[] { "RollingFile", "Console" }, config.Appenders.Keys);
            Assert.Equal("log4net.Appender.RollingFileAppender", config.Appenders["RollingFile"].TypeString);
            Assert.Equal("%date [%thread] %-5level %logger - %message%newline", config.Appenders["RollingFile"].Layout.ConversionPattern);
            // The Console appender's layout reports parser type None.
            Assert.Equal(ParserType.None, config.Appenders["Console"].Layout.ParserType);
            Assert.Null(LoggingFrameworks.Get("log4net").CreateConfiguration(Data("nlog.config")));
        }

        [Fact]
        public void SkippedTarget_IsLoggedThroughLog4net()
        {
            var memory = new MemoryAppender();
            // Configures the repository tied to the plug-in assembly, where the logging of the
            // skipped target with an invalid type must arrive.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(NLogFramework).Assembly), memory);
            new NLogFramework().CreateConfiguration(Data("nlog.config"));
            Assert.Contains(memory.GetEvents(), e => e.LoggerName == "Galmevex.Log4View.NLog.NLogConfig"
                && e.RenderedMessage.Contains("'target' element has invalid type"));
        }
    }
}
