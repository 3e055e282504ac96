// Stand-in for the rest of NDesk.Options, which no package registry serves: it hands the parsing on to
// Mono.Options, NDesk.Options' renamed successor, and turns its parse errors into NDesk's OptionException.
using System;
using System.Collections.Generic;

namespace NDesk.Options
{
    public class OptionSet : Mono.Options.OptionSet
    {
        public new List<string> Parse(IEnumerable<string> arguments)
        {
            try
            {
                return base.Parse(arguments);
            }
            catch (Mono.Options.OptionException e)
            {
                throw new OptionException(e.Message, e);
            }
        }
    }

    /// <summary>
    /// Unlike NDesk.Options' own OptionException, this one has no OptionName property.
    /// </summary>
    public class OptionException : Exception
    {
        public OptionException(string message, Exception innerException) : base(message, innerException) { }
    }
}
