using System;
using System.Windows.Forms;

namespace Galmevex.Log4View.LogEmiter
{
    static class Program
    {
        /// <summary>
        /// log4net reads its settings from the program's configuration; NLog finds NLog.config
        /// beside the program.
        /// </summary>
        [STAThread]
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new LogEmiterForm());
        }
    }
}
