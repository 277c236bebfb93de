/*
 * A Windows Forms window that produces log traffic through the wrapper's ILogger at several
 * levels. The burst buttons write a chosen number of Info messages on the UI thread. Start
 * launches two background threads that loop over LogEmitter and ErrorLogEmitter calls with random
 * arguments and pauses, and sets the Counter objects running. The static _runThread flag is the
 * stop signal shared by the UI and both thread procedures: Stop and closing clear it, wait briefly
 * for each thread, then abort it. A timer shows MsgCount and recomputes the effective rate about
 * once per second.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using Galmevex.Log4View.LogEmiter.FrameworkWrapper;
using ILogger = Galmevex.Log4View.LogEmiter.FrameworkWrapper.ILogger;
using LogLevel = Galmevex.Log4View.LogEmiter.FrameworkWrapper.LogLevel;
using Timer = System.Windows.Forms.Timer;

namespace Galmevex.Log4View.LogEmiter
{
    public class LogEmiterForm : Form
    {
        #region Static variables

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(LogEmiterForm));

        /// <summary>
        /// Stop signal read by both thread loops; set true by Start and false by Stop and form
        /// closing.
        /// </summary>
        private static bool _runThread = true;

        public static long MsgCount;

        #endregion

        #region Instance variables

        private IContainer components;
        private Label    label1;
        private Label    lblMessageCount;
        private Timer    timer;
        private Label    label2;
        private NumericUpDown numCounterSpeed;
        private Button    btnStart;
        private Button    btnStop;
        private GroupBox  groupBox1;

        private Thread _thread1;
        private Thread _thread2;
        private Label      label4;
        private Label      lblEffectiveRate;
        /// <summary>
        /// _tickCount, _lastMsgCount and _lastTime are used only by Timer1Tick to measure the rate
        /// between refreshes.
        /// </summary>
        private int        _tickCount;
        private long       _lastMsgCount;
        private DateTime   _lastTime;
        private GroupBox   groupBox2;
        private Button     btnSendBurst;
        private NumericUpDown numBurstSize;
        private Label         label3;
        private Button        btnBurstAndClose;
        private CheckBox      ckOnlyCounter;
        /// <summary>
        /// Filled once in the Load handler; Start, Stop, closing and the speed control act on every
        /// entry.
        /// </summary>
        private readonly List<Counter> _counters = new List<Counter>();

        #endregion

        #region Constructor

        
        public LogEmiterForm()
        {
            InitializeComponent();

            // define some global properties
            GlobalContext.Set("GlobalLog4NetProperty", "Log emiter");

            #region EMMIT CUSTOM LOG LEVELS

            // some testing
            LogManager.UseLog4net = true;
            LogManager.UseNLog = true;

            // The AUDIT level registered here is later looked up by name in BtnStartClick and
            // Thread1Proc.
            LogManager.AddNewLevel(35000, "AUDIT");

            #endregion
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LogEmiterForm));
            label1 = new Label();
            lblMessageCount = new Label();
            timer = new Timer(components);
            label2 = new Label();
            numCounterSpeed = new NumericUpDown();
            btnStart = new Button();
            btnStop = new Button();
            groupBox1 = new GroupBox();
            ckOnlyCounter = new CheckBox();
            label4 = new Label();
            lblEffectiveRate = new Label();
            groupBox2 = new GroupBox();
            btnBurstAndClose = new Button();
            btnSendBurst = new Button();
            numBurstSize = new NumericUpDown();
            label3 = new Label();
            ((ISupportInitialize)numCounterSpeed).BeginInit();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            ((ISupportInitialize)numBurstSize).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(6, 68);
            label1.Name = "label1";
            label1.Size = new Size(101, 13);
            label1.TabIndex = 0;
            label1.Text = "Log messages sent:";
            // 
            // lblMessageCount
            // 
            lblMessageCount.AutoSize = true;
            lblMessageCount.Location = new Point(153, 68);
            lblMessageCount.Name = "lblMessageCount";
            lblMessageCount.Size = new Size(13, 13);
            lblMessageCount.TabIndex = 1;
            lblMessageCount.Text = "0";
            // 
            // timer
            // 
            timer.Enabled = true;
            timer.Tick += Timer1Tick;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(6, 21);
            label2.Name = "label2";
            label2.Size = new Size(114, 13);
            label2.TabIndex = 2;
            label2.Text = "Counter speed (msg/s)";
            // 
            // numCounterSpeed
            // 
            numCounterSpeed.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            numCounterSpeed.Location = new Point(156, 19);
            numCounterSpeed.Maximum = new decimal(new int[] { 120000, 0, 0, 0 });
            numCounterSpeed.Name = "numCounterSpeed";
            numCounterSpeed.Size = new Size(67, 20);
            numCounterSpeed.TabIndex = 3;
            numCounterSpeed.ValueChanged += NumCounterSpeedValueChanged;
            // 
            // btnStart
            // 
            btnStart.Location = new Point(6, 125);
            btnStart.Name = "btnStart";
            btnStart.Size = new Size(82, 27);
            btnStart.TabIndex = 4;
            btnStart.Text = "Start";
            btnStart.UseVisualStyleBackColor = true;
            btnStart.Click += BtnStartClick;
            // 
            // btnStop
            // 
            btnStop.Location = new Point(141, 125);
            btnStop.Name = "btnStop";
            btnStop.Size = new Size(82, 27);
            btnStop.TabIndex = 5;
            btnStop.Text = "Stop";
            btnStop.UseVisualStyleBackColor = true;
            btnStop.Click += BtnStopClick;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(ckOnlyCounter);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(lblEffectiveRate);
            groupBox1.Controls.Add(btnStop);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(btnStart);
            groupBox1.Controls.Add(lblMessageCount);
            groupBox1.Controls.Add(numCounterSpeed);
            groupBox1.Controls.Add(label2);
            groupBox1.Location = new Point(18, 108);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(229, 158);
            groupBox1.TabIndex = 6;
            groupBox1.TabStop = false;
            groupBox1.Text = "Continous Messages";
            // 
            // ckOnlyCounter
            // 
            ckOnlyCounter.CheckAlign = ContentAlignment.MiddleRight;
            ckOnlyCounter.Location = new Point(9, 45);
            ckOnlyCounter.Name = "ckOnlyCounter";
            ckOnlyCounter.Size = new Size(160, 24);
            ckOnlyCounter.TabIndex = 8;
            ckOnlyCounter.Text = "Only counter messages";
            ckOnlyCounter.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(6, 90);
            label4.Name = "label4";
            label4.Size = new Size(124, 13);
            label4.TabIndex = 6;
            label4.Text = "Effective Speed (msg/s):";
            // 
            // lblEffectiveRate
            // 
            lblEffectiveRate.AutoSize = true;
            lblEffectiveRate.Location = new Point(153, 90);
            lblEffectiveRate.Name = "lblEffectiveRate";
            lblEffectiveRate.Size = new Size(13, 13);
            lblEffectiveRate.TabIndex = 7;
            lblEffectiveRate.Text = "0";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(btnBurstAndClose);
            groupBox2.Controls.Add(btnSendBurst);
            groupBox2.Controls.Add(numBurstSize);
            groupBox2.Controls.Add(label3);
            groupBox2.Location = new Point(12, 12);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(229, 90);
            groupBox2.TabIndex = 7;
            groupBox2.TabStop = false;
            groupBox2.Text = "Burst Messages";
            // 
            // btnBurstAndClose
            // 
            btnBurstAndClose.Location = new Point(141, 57);
            btnBurstAndClose.Name = "btnBurstAndClose";
            btnBurstAndClose.Size = new Size(82, 27);
            btnBurstAndClose.TabIndex = 6;
            btnBurstAndClose.Text = "Burst && Close";
            btnBurstAndClose.UseVisualStyleBackColor = true;
            btnBurstAndClose.Click += BtnBurstAndCloseClick;
            // 
            // btnSendBurst
            // 
            btnSendBurst.Location = new Point(6, 57);
            btnSendBurst.Name = "btnSendBurst";
            btnSendBurst.Size = new Size(82, 27);
            btnSendBurst.TabIndex = 5;
            btnSendBurst.Text = "Send Burst";
            btnSendBurst.UseVisualStyleBackColor = true;
            btnSendBurst.Click += BtnSendBurstClick;
            // 
            // numBurstSize
            // 
            numBurstSize.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            numBurstSize.Location = new Point(152, 25);
            numBurstSize.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
            numBurstSize.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numBurstSize.Name = "numBurstSize";
            numBurstSize.Size = new Size(67, 20);
            numBurstSize.TabIndex = 4;
            numBurstSize.ThousandsSeparator = true;
            numBurstSize.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(6, 27);
            label3.Name = "label3";
            label3.Size = new Size(99, 13);
            label3.TabIndex = 0;
            label3.Text = "Messages to send: ";
            // 
            // LogEmiterForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(252, 278);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "LogEmiterForm";
            Text = "Log4View LogEmiter";
            FormClosing += LogEmiterFormFormClosing;
            Load += LogEmiterFormLoad;
            ((ISupportInitialize)numCounterSpeed).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ((ISupportInitialize)numBurstSize).EndInit();
            ResumeLayout(false);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Event handler for form loading event
        /// </summary>
        private void LogEmiterFormLoad(object sender, EventArgs e)
        {
            btnStop.Enabled  = false;
            btnStart.Enabled = true;
            
            // The loop runs once, so exactly one Counter is created.
            for (int i = 0; i < 1; i++)
            {
                _counters.Add(new Counter());
            }
        }

        /// <summary>
        /// This action displays the total number of log messages sent via the different transports on the form
        /// (automatically invoked via timer event )
        /// </summary>
        private void Timer1Tick(object sender, EventArgs e)
        {
            lblMessageCount.Text = MsgCount.ToString();

            // The post-increment tests the old value, so the rate is recomputed on ticks 0, 10, 20
            // and so on; with the timer's default 100 ms interval that is roughly once a second.
            if (_tickCount++ % 10 == 0)
            {
                long curCount = MsgCount - _lastMsgCount;
                _lastMsgCount = MsgCount;

                // On the first recompute _lastTime is still DateTime.MinValue, so the span is huge
                // and the shown rate is close to zero.
                double seconds = (DateTime.Now - _lastTime).TotalSeconds;
                _lastTime      = DateTime.Now;

                // For example, if MsgCount rose by 1200 over 1.2 seconds, the label shows 1000.00.
                lblEffectiveRate.Text = (curCount/seconds).ToString("F");
            }
        }

        /// <summary>
        /// Event handler for form closing event
        /// </summary>
        private void LogEmiterFormFormClosing(object sender, FormClosingEventArgs e)
        {
            // Stop all emitter threads
            _runThread = false;
            // The flag and counters are cleared before the joins so the loops can leave on their
            // next check.
            _counters.ForEach(c => c.Run = false);

            // Each thread gets up to 100 ms to finish its loop before it is aborted.
            if (_thread1 != null && !_thread1.Join(100))
            {
                _thread1.Abort();
            }


            if (_thread2 != null && !_thread2.Join(100))
            {
                _thread2.Abort();
            }
        }

        /// <summary>
        /// Start thread 1 and 2
        /// </summary>
        private void BtnStartClick(object sender, EventArgs e)
        {
            // Make sure thread will be run
            if (!ckOnlyCounter.Checked)
            {
                // With "Only counter messages" checked this block is skipped: no threads start,
                // only the counters run, and Start stays enabled.
                btnStart.Enabled = false;
                _runThread = true;

                _thread1              = new Thread(Thread1Proc);
                _thread1.IsBackground = true;
                _thread1.Name         = "Thread 1";
                _thread1.Start();
                Logger.Info("Thread1 started");

                // sending log message at all the defined log levels
                foreach (LogLevel level in LogManager.AllLogLevels)
                {
                    // Off and All are skipped when each remaining level gets one sample message.
                    if (level.Name == "Off" || level.Name == "All") continue;
                    Logger.Log(GetType(), level, string.Format("Additional log output for level '{0}'", level));
                }
                
                // sending log message at logger with a long name without a name separator
                ILogger veryLongLogger = LogManager.GetLogger("VeryLongLoggerNameWihoutSeparator");
                veryLongLogger.Info("Message for VeryLongLoggerNameWihoutSeparator");

                // send log messages with custom log level names
                Logger.Log(GetType(), LogManager.GetLevel("Notice"), "Additional log output for level 'Notice'");
                Logger.Log(GetType(), LogManager.GetLevel("AUDIT"), "Additional log output for level 'Audit'");
                
                // MsgCount is raised by one for this whole batch of startup messages, not once per
                // message.
                MsgCount++;

                _thread2              = new Thread(Thread2Proc);
                _thread2.IsBackground = true;
                _thread2.Name         = "Thread 2";
                _thread2.Start();
                Logger.Info("Thread2 started");

                MsgCount++;
            }

            _counters.ForEach(c => c.Run = true);
            btnStop.Enabled   = true;
        }

        /// <summary>
        /// Stop thread 1 and 2
        /// </summary>
        private void BtnStopClick(object sender, EventArgs e)
        {
            // Start is re-enabled only at the end, after the threads have been joined or aborted.
            btnStop.Enabled = false;
            Cursor = Cursors.WaitCursor;

            // Stop threads
            _runThread = false;

            // The null checks cover runs where the threads were never created; a stop can block
            // the UI for up to about 200 ms, hence the wait cursor.
            if (_thread1 != null && !_thread1.Join(100))
            {
                _thread1.Abort();
            }

            if (_thread2 != null && !_thread2.Join(100))
            {
                _thread2.Abort();
            }

            _counters.ForEach(c => c.Run = false);

            Cursor = Cursors.Default;
            btnStart.Enabled = true;
        }

        /// <summary>
        /// Send a burst of messages
        /// </summary>
        private void BtnSendBurstClick(object sender, EventArgs e)
        {
            // The loop runs on the UI thread, so the form is unresponsive until the burst
            // finishes; a size of 1000 writes messages #0 to #999.
            for (int i = 0; i < numBurstSize.Value; i++)
            {
                Logger.Info("Sending Burst Message #{0}", i);
            }
        }

        /// <summary>
        /// Send a burst of messages and close the app
        /// </summary>
        private void BtnBurstAndCloseClick(object sender, EventArgs e)
        {
            // The announced count comes first so the last messages before exit can be checked
            // against it.
            Logger.Warn("Log Emiter sends {0} messages before closing", numBurstSize.Value);

            for (int i = 0; i < numBurstSize.Value; i++)
            {
                Logger.Info("Pre-Close message {0}", i);
            }

            Logger.Info("This is the last message from LogEmiter");

            // Close raises FormClosing, which stops the threads and counters.
            Close();
        }

        private void NumCounterSpeedValueChanged(object sender, EventArgs e)
        {
            // The control allows 0 to 120000 in steps of 10, so the cast to int keeps the value
            // exact; every counter gets the same rate.
            _counters.ForEach( c => c.SetMessageRate((int)numCounterSpeed.Value));
        }

        #endregion

        #region Emit thread procedures

        /// <summary>
        /// Log the messages of method calls with differnet parameters 
        /// </summary>
        private static void Thread1Proc()
        {
            // The per-thread property value tells this thread's messages apart from Thread2Proc's.
            ThreadContext.Set("ThreadProperty", "Thread1 value");

            LogEmitter logEmitter = new LogEmitter();
            ErrorLogEmitter errorLogEmitter = new ErrorLogEmitter();

            Random rand = new Random();
            int state = 0;

            ILogger stateLogger = LogManager.GetLogger("StateLogger");

            while (_runThread)
            {
                stateLogger.Info("State is {0}", state++);
                // state is logged before it is incremented and resets after passing 5, so the
                // logged values cycle 0, 1, 2, 3, 4, 5, 0.
                if (state > 5) state = 0;
                
                logEmitter.Proc1(rand.Next(0, 100));
                // The flag is checked after each emitter call so a stop takes effect before the
                // next sleep.
                if (!_runThread) return;
                Thread.Sleep(rand.Next(60, 80));
                
                logEmitter.Proc2(rand.Next(-1000, 130000));
                if (!_runThread) return;
                Thread.Sleep(rand.Next(0, 80));

                errorLogEmitter.Proc2(rand.Next(-1000, 130000));
                if (!_runThread) return;
                // The three pauses add 360 to 657 ms per cycle, plus the time spent in the emitter
                // calls.
                Thread.Sleep(rand.Next(300, 500));
                
                // send log messages with custom log level names
                Logger.Log(typeof (LogEmiterForm), LogManager.GetLevel("Notice"), "Thread 1 cycle completed");
                Logger.Log(typeof(LogEmiterForm), LogManager.GetLevel("AUDIT"), "Additional log output for level 'AUDIT'");
                
                // from time to time, write messages of a new logger in the middle
                if (rand.Next(1000) > 950)
                {
                    // rand.Next(1000) exceeds 950 for 49 of its 1000 values, so about one cycle in
                    // twenty logs through a newly named logger.
                    string newLoggerName = "Additional.Logger.Number" + rand.Next();
	                ILogger logger = LogManager.GetLogger(newLoggerName);
                    logger.Info("New logger: {0}", newLoggerName);
                }
            }
        }

        /// <summary>
        /// Log the messages of method calls with differnet parameters 
        /// </summary>
        private static void Thread2Proc()
        {
            // This thread uses the same emitters as Thread1Proc, with longer pauses and no state
            // or custom-level messages.
            ThreadContext.Set("ThreadProperty", "Thread2 extended value");

            LogEmitter logEmitter = new LogEmitter();
            ErrorLogEmitter errorLogEmitter = new ErrorLogEmitter();

            Random rand = new Random();

            while (_runThread)
            {
                logEmitter.Proc1(rand.Next(0, 100));
                Thread.Sleep(rand.Next(100, 150));
                // Here the flag is checked after the first sleep and after the third, but not
                // after the error emitter call.
                if (!_runThread) return;

                Thread.Sleep(rand.Next(0, 150));
                logEmitter.Proc2(rand.Next(-1000, 130000));
                
                Thread.Sleep(rand.Next(0, 150));
                if (!_runThread) return;
                errorLogEmitter.Proc2(rand.Next(-1000, 130000));

                // The four pauses add 400 to 1046 ms per cycle.
                Thread.Sleep(rand.Next(300, 600));
            }
        }

        #endregion
    }
}
