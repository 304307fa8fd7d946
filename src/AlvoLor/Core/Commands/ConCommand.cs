/*
 * A console command that pairs a name with an action and adds itself to the console's registry
 * when constructed.
 */
using System;

namespace AlvoLor.Core.Commands
{
    /// <summary>
    /// A named console command; it registers itself with the console when created.
    /// </summary>
    public class ConCommand
    {
        private readonly Action<string[]> action;

        /// <summary>
        /// The action that takes no arguments ignores whatever arguments the console passes.
        /// </summary>
        public ConCommand(string name, Action action, string description = "", ConFlags flags = ConFlags.None)
            : this(name, args => action(), description, flags)
        {
        }

        public ConCommand(string name, Action<string[]> action, string description = "", ConFlags flags = ConFlags.None)
        {
            Name = name;
            Description = description;
            Flags = flags;
            this.action = action;
            // Registering a name that is already taken replaces the earlier command or variable.
            Console.Register(name, this);
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public ConFlags Flags { get; private set; }

        public void Execute(string[] args)
        {
            action(args);
        }
    }
}
