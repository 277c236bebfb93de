// Stand-in for DevExpress WinForms editors (not served by any registry), built on WinForms
// controls: only the members the database receiver and its configuration control use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public enum ImageLocation
    {
        Default,
        TopCenter,
        TopLeft,
        TopRight,
        MiddleCenter,
        MiddleLeft,
        MiddleRight,
        BottomCenter,
        BottomLeft,
        BottomRight
    }

    public class XtraUserControl : UserControl
    {
    }

    public class SimpleButton : Button
    {
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// Where set, gets the message instead of a modal box, for a host without a user.
        /// </summary>
        public static Func<string, string, DialogResult> ShowHandler { get; set; }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var handler = ShowHandler;
            return handler != null ? handler(text, caption) : MessageBox.Show(text, caption, buttons, icon);
        }
    }

    /// <summary>
    /// A text box with a drop-down list and editor buttons on its right.
    /// </summary>
    public class ComboBoxEdit : UserControl
    {
        private readonly ComboBox _comboBox = new ComboBox { Dock = DockStyle.Fill };

        public ComboBoxEdit()
        {
            Properties = new RepositoryItemComboBox(this);
            Controls.Add(_comboBox);
            _comboBox.TextChanged += (s, e) => OnTextChanged(e);
            _comboBox.DropDown += (s, e) =>
            {
                _comboBox.Items.Clear();
                _comboBox.Items.AddRange(Properties.Items.ToArray());
            };
            _comboBox.Click += (s, e) => Properties.RaiseClick(this);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RepositoryItemComboBox Properties { get; private set; }

        public event ButtonPressedEventHandler ButtonPressed;

        [Browsable(true)]
        public override string Text
        {
            get { return _comboBox.Text; }
            set { _comboBox.Text = value; }
        }

        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = _comboBox.ForeColor = value; }
        }

        internal void AddButton(EditorButton button)
        {
            if (button.Kind == ButtonPredefines.Combo)
                return;
            var control = new Button
            {
                Text = button.Caption ?? (button.Kind == ButtonPredefines.OK ? "OK" : "..."),
                Width = button.Width > 0 ? button.Width : 28, Dock = DockStyle.Right,
                Enabled = button.Enabled, Visible = button.Visible
            };
            button.Control = control;
            control.Click += (s, e) => PressButton(button);
            Controls.Add(control);
        }

        /// <summary>
        /// Raises ButtonPressed of the editor and of its properties, and the click on the editor, as
        /// a click on the button does.
        /// </summary>
        public void PressButton(EditorButton button)
        {
            var args = new ButtonPressedEventArgs(button);
            if (ButtonPressed != null)
                ButtonPressed(this, args);
            Properties.RaiseButtonPressed(this, args);
            Properties.RaiseClick(this);
        }
    }

    public class SpinEdit : UserControl
    {
        private readonly NumericUpDown _spin = new NumericUpDown { Dock = DockStyle.Fill };

        public SpinEdit()
        {
            Properties = new RepositoryItemSpinEdit(_spin);
            Height = _spin.PreferredHeight;
            Controls.Add(_spin);
        }

        public RepositoryItemSpinEdit Properties { get; private set; }

        public decimal Value
        {
            get { return _spin.Value; }
            set { _spin.Value = Math.Max(_spin.Minimum, Math.Min(_spin.Maximum, value)); }
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines
    {
        Ellipsis,
        Delete,
        OK,
        Plus,
        Minus,
        Redo,
        Undo,
        Down,
        Up,
        Left,
        Right,
        Combo,
        Close,
        Glyph,
        Clear,
        Search,
        DropDown,
        SpinUp,
        SpinDown,
        SpinLeft,
        SpinRight
    }

    public enum EditValueChangedFiringMode
    {
        Default,
        Buffered
    }

    public class EditorButton
    {
        private bool _enabled = true;

        public EditorButton()
            : this(ButtonPredefines.Ellipsis)
        {
        }

        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
            Visible = true;
        }

        /// <summary>
        /// This stub keeps only kind, caption, width, enabled, visible, tool tip and tag; isLeft,
        /// the image, its location, shortcut, appearance, super tip and transparency are ignored
        /// and every button is docked right, unlike DevExpress, which draws the image and puts left
        /// buttons on the left.
        /// </summary>
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
            ImageLocation imageLocation, Image image, KeyShortcut shortcut, SerializableAppearanceObject appearance,
            string toolTip, object tag, SuperToolTip superTip, bool enableImageTransparency)
            : this(kind)
        {
            Caption = caption;
            Width = width;
            _enabled = enabled;
            Visible = visible;
            ToolTip = toolTip;
            Tag = tag;
        }

        public ButtonPredefines Kind { get; private set; }
        /// <summary>
        /// Caption, Width, Visible, ToolTip and Tag are set only through the constructor in this
        /// stub, while DevExpress lets them be changed later and updates the shown button.
        /// </summary>
        public string Caption { get; private set; }
        public int Width { get; private set; }
        public bool Visible { get; private set; }
        public string ToolTip { get; private set; }
        public object Tag { get; private set; }

        internal Control Control { get; set; }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                if (Control != null)
                    Control.Enabled = value;
            }
        }
    }

    public class EditorButtonCollection : List<EditorButton>
    {
        private readonly Action<EditorButton> _added;

        internal EditorButtonCollection(Action<EditorButton> added)
        {
            _added = added;
        }

        /// <summary>
        /// Only AddRange makes a button appear here; Add, Insert and the other List members store
        /// it without a control, unlike DevExpress, which shows any button added to the collection.
        /// </summary>
        public new void AddRange(IEnumerable<EditorButton> buttons)
        {
            foreach (var button in buttons)
            {
                Add(button);
                _added(button);
            }
        }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button)
        {
            Button = button;
        }

        public EditorButton Button { get; private set; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    public class ComboBoxItemCollection : List<object>
    {
        public void AddRange(IEnumerable<string> items)
        {
            base.AddRange(items);
        }
    }

    public class MaskProperties
    {
        public string EditMask { get; set; }
        public bool SaveLiteral { get; set; }
        public bool UseMaskAsDisplayFormat { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class RepositoryItemButtonEdit : RepositoryItem
    {
        public RepositoryItemButtonEdit(Action<EditorButton> added)
        {
            Buttons = new EditorButtonCollection(added);
        }

        public EditorButtonCollection Buttons { get; private set; }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        private readonly ComboBoxItemCollection _items = new ComboBoxItemCollection();

        internal RepositoryItemComboBox(ComboBoxEdit owner)
            : base(owner.AddButton)
        {
        }

        public ComboBoxItemCollection Items
        {
            get { return _items; }
        }

        public int DropDownRows { get; set; }

        public event EventHandler Click;
        public event ButtonPressedEventHandler ButtonPressed;

        internal void RaiseClick(object sender)
        {
            if (Click != null)
                Click(sender, EventArgs.Empty);
        }

        internal void RaiseButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            if (ButtonPressed != null)
                ButtonPressed(sender, e);
        }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private readonly NumericUpDown _spin;

        internal RepositoryItemSpinEdit(NumericUpDown spin)
            : base(button => { })
        {
            _spin = spin;
            Mask = new MaskProperties();
        }

        /// <summary>
        /// These are only stored; the spin control here applies neither the firing mode nor the
        /// edit mask, which DevExpress uses for input and display.
        /// </summary>
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        public MaskProperties Mask { get; private set; }

        public decimal Increment
        {
            get { return _spin.Increment; }
            set { _spin.Increment = value; }
        }

        public decimal MaxValue
        {
            get { return _spin.Maximum; }
            set { _spin.Maximum = value; }
        }

        public decimal MinValue
        {
            get { return _spin.Minimum; }
            set { _spin.Minimum = value; }
        }
    }

    /// <summary>
    /// The check box editor of a grid column; it may cancel a change in EditValueChanging.
    /// </summary>
    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public event ChangingEventHandler EditValueChanging;

        internal bool RaiseEditValueChanging(object oldValue, object newValue)
        {
            var args = new ChangingEventArgs(oldValue, newValue);
            if (EditValueChanging != null)
                EditValueChanging(this, args);
            return !args.Cancel;
        }
    }
}
