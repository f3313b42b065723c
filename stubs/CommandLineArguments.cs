// Stand-in for NI's Shell platform: the command line that the host hands to the application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments
{
    public sealed class CommandLineArguments : IEnumerable<KeyValuePair<string, IEnumerable<string>>>
    {
        private readonly Dictionary<string, List<string>> arguments = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly string commandLine;

        public CommandLineArguments(IEnumerable<string> tokens)
        {
            this.commandLine = string.Join(" ", tokens);
            List<string> values = null;
            foreach (var token in tokens)
            {
                if (token.StartsWith("-", StringComparison.Ordinal) || token.StartsWith("/", StringComparison.Ordinal))
                {
                    var name = token.Substring(1);
                    if (!this.arguments.TryGetValue(name, out values))
                    {
                        values = this.arguments[name] = new List<string>();
                    }
                }
                else
                {
                    values?.Add(token);
                    values = null;
                }
            }
        }

        public int Count => this.arguments.Count;

        public bool ContainsArgument(string name) => this.arguments.ContainsKey(name);

        public bool TryGetArgument(string name, out string value)
        {
            value = this.TryGetArguments(name, out var values) ? values.FirstOrDefault() : null;
            return value != null;
        }

        public bool TryGetArguments(string name, out IEnumerable<string> values)
        {
            var found = this.arguments.TryGetValue(name, out var list);
            values = list;
            return found;
        }

        public IEnumerator<KeyValuePair<string, IEnumerable<string>>> GetEnumerator() =>
            this.arguments.Select(a => new KeyValuePair<string, IEnumerable<string>>(a.Key, a.Value)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        public override string ToString() => this.commandLine;
    }
}
