using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// The module that the command line asks to open after the start (-module, -test,
    /// -activeaud, -calibrate) and the parameters handed to it (App.ProcessCommandLine).
    /// </summary>
    public class StartModule
    {
        public ModuleId ModuleId;

        public List<object> Parameters;

        /// <summary>
        /// The start module of the arguments a second start forwards (the first is the program's
        /// path); a value with blanks is quoted again so it stays one option.
        /// </summary>
        public static StartModule FromArguments(IEnumerable<string> args)
        {
            var start = new StartModule();
            var helper = new CommandLineHelper();
            var commandLine = string.Join(" ", args.Skip(1).Select(a =>
                a.Any(char.IsWhiteSpace) && a.IndexOfAny(new[] { ':', '=' }) is int i && i > 0 ? a.Substring(0, i + 1) + "\"" + a.Substring(i + 1).Trim('"') + "\"" : a));
            helper.Parse(commandLine, (cmd, param) => { start.Pick(cmd, param, helper); return null; });
            return start;
        }

        /// <summary>Takes the option when it is one of these; false for any other option.</summary>
        public bool Pick(string cmd, string param, CommandLineHelper cmdHelper)
        {
            switch (cmd.ToLowerInvariant())
            {
                case "moduleid":
                case "module":
                    // An unknown module name makes TryParse set the default ModuleId value.
                    Enum.TryParse(param, true, out ModuleId);
                    break;
                case "testid":
                case "test":
                    Enum.TryParse(param, true, out TestId testId);
                    if (testId != TestId.None)
                    {
                        ModuleId = testId.ToModuleId();
                        (Parameters ?? (Parameters = new List<object>())).Add(testId);
                    }
                    break;
                case "activeaud":
                    if (cmdHelper["client"]?.IndexOf("activeaudtest", StringComparison.OrdinalIgnoreCase) >= 0)
                        ModuleId = ModuleId.Aud;
                    break;
                case "calibrate":
                    // A calibrate argument that is not a module name falls back to the Audiometer
                    // module; the whole command is passed on as a module parameter.
                    if (param != null && !Enum.TryParse(param, true, out ModuleId))
                        ModuleId = ModuleId.Aud;
                    (Parameters ?? (Parameters = new List<object>())).Add(cmd + (param != null ? " " + param : string.Empty));
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
