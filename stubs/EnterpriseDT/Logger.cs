// stubs/EnterpriseDT: edtFTPnet's debug log, fed with FluentFTP's messages (see EnterpriseDT.csproj).
using System;

namespace EnterpriseDT.Util.Debug
{
    public class LogMessageEventArgs : EventArgs
    {
        public LogMessageEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public static class Logger
    {
        public static bool LogToConsole { get; set; }
        public static event EventHandler<LogMessageEventArgs> LogMessageReceived;

        internal static void Log(string message)
        {
            if (LogToConsole) Console.WriteLine(message);
            var handler = LogMessageReceived;
            if (handler != null) handler(null, new LogMessageEventArgs(message));
        }
    }
}
