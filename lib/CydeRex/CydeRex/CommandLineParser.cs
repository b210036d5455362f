/*
 * Parses switches in one pass into a case-insensitive dictionary; arguments that are neither
 * switches nor taken as a value are ignored, and the indexer returns null for an absent switch.
 */
using System;
using System.Collections.Generic;

namespace CydeRex
{
    /// <summary>
    /// Switches of a command line: "-name value" gives Params["name"] = "value", a switch with no
    /// value (e.g. "-?") gives "".
    /// </summary>
    public class CommandLineParser
    {
        public CommandLineParser(string[] args)
        {
            Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                if (!IsSwitch(args[i])) continue;
                string name = args[i].Substring(1);
                // A next argument that is not a switch becomes the value and is skipped by ++i; a
                // repeated switch keeps its last value, so "-s a -s b" gives "b".
                Params[name] = i + 1 < args.Length && !IsSwitch(args[i + 1]) ? args[++i] : "";
            }
        }

        static bool IsSwitch(string arg)
        {
            return arg.Length > 1 && arg[0] == '-';
        }

        public Dictionary<string, string> Params { get; private set; }

        public string this[string key]
        {
            get { string value; return Params.TryGetValue(key, out value) ? value : null; }
        }
    }
}
