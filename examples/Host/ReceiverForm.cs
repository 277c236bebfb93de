/*
 * Hosts one receiver page in a WinForms dialog. The page fills the window above a bottom strip
 * that holds the read filter check box, a label with the filter range and OK. The page is added
 * with Add after construction, and UpdateControls enables OK from the page's IsValid. Setting
 * ReadFilterStart or ReadFilterEnd rewrites the label.
 */
using System;
using System.Windows.Forms;
using Galmevex.Log4View.Receiver;

namespace Galmevex.Log4View.Host
{
    /// <summary>
    /// The viewer's receiver dialog, reduced to its part for one receiver page: OK follows the
    /// page's IsValid, and the read filter range is shown below it.
    /// </summary>
    internal class ReceiverForm : Form, IReceiverForm
    {
        private readonly CheckBox _useReadFilter = new CheckBox { Text = "Use read filter", Dock = DockStyle.Left, Width = 120 };
        private readonly Label _readFilter = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
        private readonly Button _ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
        private DateTime _readFilterStart;
        private DateTime _readFilterEnd;

        public ReceiverForm(string title, bool useReadFilter)
        {
            Text = title;
            ClientSize = new System.Drawing.Size(480, 380);
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            // Docked controls are laid out from the last added to the first, so OK takes the right
            // edge, the check box the left, and the label, added first, fills what is left.
            bottom.Controls.Add(_readFilter);
            bottom.Controls.Add(_useReadFilter);
            bottom.Controls.Add(_ok);
            Controls.Add(bottom);
            AcceptButton = _ok;
            _useReadFilter.Checked = useReadFilter;
        }

        public IReceiverControl ReceiverControl { get; private set; }

        /// <summary>
        /// Puts the receiver's page into the dialog.
        /// </summary>
        public void Add(IReceiverControl receiverControl)
        {
            ReceiverControl = receiverControl;
            var control = (Control)receiverControl;
            control.Dock = DockStyle.Fill;
            // BringToFront makes the page the last control laid out, so its Fill takes only the
            // space above the bottom panel.
            Controls.Add(control);
            control.BringToFront();
        }

        public void UpdateControls()
        {
            // OK stays enabled until this is first called; afterwards it needs an added page that
            // reports itself valid.
            _ok.Enabled = ReceiverControl != null && ReceiverControl.IsValid;
        }

        public bool UseReadFilter
        {
            get { return _useReadFilter.Checked; }
            set { _useReadFilter.Checked = value; }
        }

        public DateTime ReadFilterStart
        {
            get { return _readFilterStart; }
            // Either bound rewrites the label with both values; before the first set the label is
            // empty.
            set { _readFilterStart = value; ShowReadFilter(); }
        }

        public DateTime ReadFilterEnd
        {
            get { return _readFilterEnd; }
            set { _readFilterEnd = value; ShowReadFilter(); }
        }

        private void ShowReadFilter()
        {
            _readFilter.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss} - {1:yyyy-MM-dd HH:mm:ss}", _readFilterStart, _readFilterEnd);
        }
    }
}
