// Stand-in for the Jotunn mod library: its GUID, the network compatibility attribute and the
// console commands, which CommandManager keeps by name.
using System;
using System.Collections.Generic;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced }

    public enum VersionStrictness { None }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// Unlike Jotunn's own attribute, which keeps both values for its version check, this stub
        /// ignores its arguments.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) { }
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        public Dictionary<string, Entities.ConsoleCommand> Commands { get; } = new Dictionary<string, Entities.ConsoleCommand>();

        public void AddConsoleCommand(Entities.ConsoleCommand command) => Commands[command.Name] = command;
    }
}
