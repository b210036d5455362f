using System.Drawing;

namespace CydeRex.Pos
{
    /// <summary>
    /// A line for the POS monitor, in its colours. IsError keeps it in view; SignalRefresh asks
    /// the monitor to reload the queue.
    /// </summary>
    public class PosMonitorMessage
    {
        public PosMonitorMessage(string text, Color foreColor, Color backColor)
        {
            Text = text;
            ForeColor = foreColor;
            BackColor = backColor;
        }

        public string Text { get; private set; }
        public Color ForeColor { get; private set; }
        public Color BackColor { get; private set; }
        public bool IsError { get; set; }
        public bool SignalRefresh { get; set; }
    }
}
