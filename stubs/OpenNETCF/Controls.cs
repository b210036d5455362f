// stubs/OpenNETCF: replacements for the OpenNETCF Smart Device Framework controls that Ordering
// (013) uses, written over the desktop Windows Forms controls: the members the forms call only.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OpenNETCF.Drawing
{
    public enum ContentAlignment2
    {
        TopCenter, BottomCenter
    }
}

namespace OpenNETCF.Windows.Forms
{
    using OpenNETCF.Drawing;

    /// <summary>A button with an image and separate image and text alignments.</summary>
    public class Button2 : Button
    {
        public new ContentAlignment2 ImageAlign
        {
            set { base.ImageAlign = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), value.ToString()); }
        }

        public new ContentAlignment2 TextAlign
        {
            set { base.TextAlign = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), value.ToString()); }
        }
    }

    /// <summary>A combo box that a form's component container owns.</summary>
    public class ComboBox2 : ComboBox
    {
        public ComboBox2(IContainer container)
        {
            container.Add(this);
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
    }

    /// <summary>An item of the smart list control.</summary>
    public class SmartListItem
    {
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
        public int ImageIndex { get; set; }
        public string Text { get; set; }
    }

    /// <summary>Watches the device's battery; this machine has none to watch.</summary>
    public class BatteryMonitor : Component
    {
        public BatteryMonitor(IContainer container)
        {
            container.Add(this);
        }
    }

    /// <summary>The wait cursor while it is in scope.</summary>
    public class Cursor2 : IDisposable
    {
        public Cursor2()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = Cursors.Default;
        }
    }
}
