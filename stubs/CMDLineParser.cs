// Stand-in for the outside CMDLine.CMDLineParser library, which no package registry serves.
// It holds only the members that Program.Main calls: string options with aliases, Parse and HelpMessage.
using System;
using System.Collections.Generic;
using System.Text;

namespace CMDLine
{
    public class CMDLineParser
    {
        private List<Option> options = new List<Option>();

        public class CMDLineParserException : Exception
        {
            public CMDLineParserException(string message) : base(message) { }
        }

        public class Option
        {
            internal List<string> Names = new List<string>();
            internal string Description;
            internal bool Required;
            public object Value;

            public void AddAlias(string alias)
            {
                Names.Add(alias);
            }
        }

        public Option AddStringParameter(string name, string description, bool required)
        {
            Option option = new Option();
            option.Names.Add(name);
            option.Description = description;
            option.Required = required;
            options.Add(option);
            return option;
        }

        public void Parse(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Option option = options.Find(o => o.Names.Contains(args[i]));
                if (option == null)
                    throw new CMDLineParserException("Unknown option: " + args[i]);
                if (i + 1 >= args.Length)
                    throw new CMDLineParserException("Missing value for option: " + args[i]);
                option.Value = args[++i];
            }
            foreach (Option option in options)
                if (option.Required && option.Value == null)
                    throw new CMDLineParserException("Missing required option: " + option.Names[0]);
        }

        public string HelpMessage()
        {
            StringBuilder help = new StringBuilder("Options:\r\n");
            foreach (Option option in options)
                help.Append("  " + string.Join(", ", option.Names) + " VALUE\t" + option.Description
                    + (option.Required ? " (required)" : "") + "\r\n");
            return help.ToString();
        }
    }
}
