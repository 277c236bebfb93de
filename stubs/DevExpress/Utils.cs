// Stand-in for DevExpress WinForms (not served by any registry): the DevExpress.Utils types that
// the database receiver's configuration control names.
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }

    /// <summary>Appearance settings of an editor button; the stand-in paints with WinForms defaults.</summary>
    public class SerializableAppearanceObject
    {
    }

    public class SuperToolTip
    {
    }

    public class KeyShortcut
    {
        public KeyShortcut(Keys key)
        {
            Key = key;
        }

        public Keys Key { get; private set; }
    }
}
