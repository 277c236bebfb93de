/*
 * Runs the viewer's plug-ins from a console. Every Galmevex.*.dll beside the program is composed
 * through MEF into receiver factories and logging frameworks, and the first argument picks one of
 * four commands. Import and convert turn a framework configuration or an older configuration file
 * into receiver files. Receive starts the receiver that a file describes and prints its messages,
 * and configure edits such a file in the receiver's own page. Receiver files are written by Save
 * and read by Load with a data contract serializer whose known types come from the factories; exit
 * code 0 means success, 1 a failed start or a cancelled dialog, 2 the usage text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using DevExpress.XtraEditors;
using Galmevex.Log4View.Configuration;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.Receiver;

namespace Galmevex.Log4View.Host
{
    /// <summary>
    /// Does the viewer's part for the plug-ins: composes them through MEF, hands in what the viewer
    /// hands in, and prints what comes back.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Filled once in Main before any command runs, and read by every command, so they must be
        /// set before Import, Convert, Load, Receive or Configure is called.
        /// </summary>
        private static IList<IReceiverFactory> _factories;
        private static IList<ILoggingFramework> _frameworks;

        [STAThread]
        private static int Main(string[] args)
        {
            // Only assemblies named Galmevex.*.dll in the program's base directory are searched,
            // so a plug-in must sit beside the host under such a name.
            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "Galmevex.*.dll");
            var container = new CompositionContainer(catalog);
            _factories = container.GetExportedValues<IReceiverFactory>().ToList();
            _frameworks = container.GetExportedValues<ILoggingFramework>().ToList();
            // The viewer shows a receiver's errors in message boxes; a console host prints them.
            XtraMessageBox.ShowHandler = (text, caption) =>
            {
                Console.WriteLine("{0}: {1}", caption, text);
                // Always OK, whatever buttons the receiver asked for, so a question box counts as
                // confirmed.
                return System.Windows.Forms.DialogResult.OK;
            };

            // A command needs at least its name and a file; with fewer than two arguments the
            // switch gets null and the usage is printed.
            switch (args.Length > 1 ? args[0] : null)
            {
                case "import":
                    Import(args[1]);
                    return 0;
                case "convert":
                    Convert(args[1]);
                    return 0;
                case "receive":
                    // Any arguments after the file are the optional read filter, passed on as they
                    // are.
                    return Receive(args[1], args.Skip(2).ToArray());
                case "configure":
                    return Configure(args[1]);
                default:
                    Console.WriteLine("usage: Host.exe import <nlog.config> | convert <old-config.xml> | receive <receiver.xml> [from until] | configure <receiver.xml>");
                    Console.WriteLine("receivers: {0}", string.Join(", ", _factories.Select(f => f.Name)));
                    Console.WriteLine("frameworks: {0}", string.Join(", ", _frameworks.Select(f => f.FrameworkId)));
                    // The lists show which plug-ins the catalog found, which helps when a command
                    // does nothing.
                    return 2;
            }
        }

        /// <summary>
        /// A receiver configuration for every appender of the file that a receiver type can read.
        /// </summary>
        private static void Import(string configFile)
        {
            foreach (var framework in _frameworks)
            {
                var config = framework.CreateConfiguration(configFile);
                // A framework gives null for a file it cannot read, and the next framework is
                // tried.
                if (config == null)
                    continue;
                var source = new SourceConfig { Name = Path.GetFileNameWithoutExtension(configFile) };
                foreach (var appender in config.Appenders.Values)
                {
                    foreach (var factory in _factories)
                    {
                        // Each factory decides whether it can read this appender, and null means
                        // it cannot. One appender accepted by several factories gives several
                        // configurations under the same file name, so the last one written is what
                        // stays on disk.
                        var receiverConfig = factory.CreateReceiverConfig(source, appender);
                        if (receiverConfig == null)
                            continue;
                        // Records on the configuration which framework produced the appender it
                        // was made from.
                        receiverConfig.LoggingFrameworkId = framework.FrameworkId;
                        Save(factory, receiverConfig, appender.Name + ".receiver.xml");
                    }
                }
            }
        }

        private static void Convert(string oldConfigFile)
        {
            var oldConfig = new DsConfig();
            oldConfig.ReadXml(oldConfigFile);
            foreach (var receiver in oldConfig.Receivers)
            {
                foreach (var factory in _factories)
                {
                    // A factory gives null for an old receiver definition it does not handle; the
                    // whole old configuration is passed along with the definition.
                    var receiverConfig = factory.ConvertReceiverDefinition(receiver, oldConfig);
                    if (receiverConfig != null)
                        Save(factory, receiverConfig, receiver.Name + ".receiver.xml");
                }
            }
        }

        private static DataContractSerializer Serializer(IEnumerable<Type> knownTypes)
        {
            // ReceiverConfig is the declared root, so every concrete configuration class must be
            // among the known types, or writing or reading an instance of it fails.
            return new DataContractSerializer(typeof(ReceiverConfig), knownTypes);
        }

        private static void Save(IReceiverFactory factory, ReceiverConfig receiverConfig, string file)
        {
            // The using closes the writer before the file is read back below, so the printed text
            // is the complete file.
            using (var writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
                Serializer(factory.ConfigType).WriteObject(writer, receiverConfig);
            Console.WriteLine("{0} ({1}): {2}", receiverConfig.Name, factory.Name, receiverConfig.Description);
            Console.WriteLine(File.ReadAllText(file));
            Console.WriteLine("saved as {0}", file);
        }

        internal static ReceiverConfig Load(string file)
        {
            // The receiver type is not known before reading, so the serializer gets the config
            // types of every factory; a file whose type no loaded plug-in provides cannot be read.
            using (var reader = XmlReader.Create(file))
                return (ReceiverConfig)Serializer(_factories.SelectMany(f => f.ConfigType)).ReadObject(reader);
        }

        /// <summary>
        /// Starts the receiver and prints its messages until Enter is pressed or the input ends.
        /// </summary>
        private static int Receive(string receiverFile, string[] filter)
        {
            var config = Load(receiverFile);
            // Single throws when no factory, or more than one, has the file's receiver type.
            var factory = _factories.Single(f => f.ReceiverTypeId == config.ReceiverTypeId);
            // The receiver's progress reports are printed through ConsoleProgress.
            LogReceiver.MainForm = new ConsoleProgress();
            using (var receiver = factory.CreateReceiver(config))
            {
                // Only exactly two extra arguments set a filter; one or three are ignored. Both
                // are parsed with the invariant culture, so their form does not depend on the
                // machine, and an unparsable value throws FormatException.
                if (filter.Length == 2)
                {
                    receiver.UseFilter = true;
                    receiver.ReadFrom = DateTime.Parse(filter[0], CultureInfo.InvariantCulture);
                    receiver.ReadUntil = DateTime.Parse(filter[1], CultureInfo.InvariantCulture);
                }
                // Subscribed before Start, so messages delivered once reading begins are printed.
                // The level is padded to five characters, and a message with an exception gets it
                // on a new line indented by four spaces.
                receiver.MessagesReceived += (sender, e) =>
                {
                    foreach (var msg in e.Messages)
                        Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1,-5} {2} [{3}] {4}{5}", msg.Time, msg.Level, msg.Logger, msg.Thread,
                            msg.Message, msg.Exception == null ? null : Environment.NewLine + "    " + msg.Exception);
                };
                try
                {
                    receiver.Start();
                }
                catch (Exception ex)
                {
                    // Only the exception's message is printed; the using still disposes the
                    // receiver on this return.
                    Console.WriteLine("Start failed: {0}", ex.Message);
                    return 1;
                }
                Console.WriteLine("Receiving from {0}; press Enter to stop.", config.Description);
                // ReadLine returns at Enter and also when the input ends, so piped or closed input
                // stops the receiver as well.
                Console.ReadLine();
                // Reading is cancelled before the using disposes the receiver.
                receiver.CancelRead();
            }
            Console.WriteLine("Stopped.");
            return 0;
        }

        /// <summary>
        /// Opens the receiver's page in a dialog; OK writes the page back into the file.
        /// </summary>
        private static int Configure(string receiverFile)
        {
            var config = Load(receiverFile);
            var factory = _factories.Single(f => f.ReceiverTypeId == config.ReceiverTypeId);
            System.Windows.Forms.Application.EnableVisualStyles();
            // The dialog opens with the read filter check box checked.
            using (var form = new ReceiverForm(factory.Name + ": " + config.Name, true))
            {
                var control = factory.CreateReceiverControl(config, form);
                form.Add(control);
                // Any result but OK leaves the file untouched and exits with 1.
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return 1;
                // The page's fields reach control.ReceiverConfig only here, so this must come
                // before Save, which overwrites the file the configuration was loaded from.
                control.WriteConfiguration();
                Save(factory, control.ReceiverConfig, receiverFile);
                // The range is what the page set on the form; this code only prints it.
                Console.WriteLine("read filter: {0} - {1}", form.ReadFilterStart, form.ReadFilterEnd);
            }
            return 0;
        }

        private class ConsoleProgress : IProgressView
        {
            public void ShowProgressBar(string text)
            {
                Console.WriteLine("[progress] {0}", text);
            }

            public void UpdateProgress(int step, int steps, double fraction)
            {
                // Step and steps are ignored; the fraction is printed as a whole percent, so 0.256
                // shows as about 26 percent, with the sign placed as the culture decides.
                Console.WriteLine("[progress] {0:P0}", fraction);
            }
        }
    }
}
