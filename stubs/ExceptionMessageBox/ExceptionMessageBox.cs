// Stand-in for Microsoft.SqlServer.MessageBox.ExceptionMessageBox (not served by any registry): a
// message box with the exception's messages, inner ones included.
using System;
using System.Windows.Forms;

namespace Microsoft.SqlServer.MessageBox
{
    public enum ExceptionMessageBoxButtons
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }

    public enum ExceptionMessageBoxSymbol
    {
        None,
        Information,
        Warning,
        Error,
        Question
    }

    public class ExceptionMessageBox
    {
        private readonly Exception _exception;
        private readonly ExceptionMessageBoxSymbol _symbol;

        public ExceptionMessageBox(Exception exception, ExceptionMessageBoxButtons buttons, ExceptionMessageBoxSymbol symbol)
        {
            _exception = exception;
            _symbol = symbol;
        }

        /// <summary>
        /// Where set, gets the exception instead of a modal box, for a host without a user.
        /// </summary>
        public static Action<Exception> ShowHandler { get; set; }

        public DialogResult Show(IWin32Window owner)
        {
            if (ShowHandler != null)
            {
                ShowHandler(_exception);
                return DialogResult.OK;
            }
            var text = _exception.Message;
            for (var inner = _exception.InnerException; inner != null; inner = inner.InnerException)
                text += Environment.NewLine + Environment.NewLine + inner.Message;
            var icon = _symbol == ExceptionMessageBoxSymbol.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Error;
            return System.Windows.Forms.MessageBox.Show(owner, text, _exception.GetType().Name, MessageBoxButtons.OK, icon);
        }
    }
}
