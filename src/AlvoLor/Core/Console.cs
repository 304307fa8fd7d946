/*
 * Routes console output to Unity's log and runs console lines by name. Commands and variables add
 * themselves through Register when they are constructed. Execute splits a line into tokens, finds
 * the registered item, and then runs a command or reads or sets a variable. Before the first
 * lookup, EnsureInitialized forces the static constructors that create these objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using AlvoLor.Core.Commands;
using AlvoLor.Core.Commands.ConVars;
using AlvoLor.Gameplay.GameType;
using UnityEngine;

namespace AlvoLor.Core
{
    /// <summary>
    /// The game console: prints through Debug and runs console commands and variables by name.
    /// </summary>
    public static class Console
    {
        /// <summary>
        /// Names match regardless of case.
        /// </summary>
        private static readonly Dictionary<string, object> registry = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private static bool isInitialized;

        internal static void Register(string name, object item)
        {
            registry[name] = item;
        }

        public static void Print(string message, LogType logType = LogType.Log)
        {
            switch (logType)
            {
                case LogType.Warning: Debug.LogWarning(message); break;
                case LogType.Error: case LogType.Assert: case LogType.Exception: Debug.LogError(message); break;
                default: Debug.Log(message); break;
            }
        }

        public static void PrintFormatted(string format, params object[] args)
        {
            Print(string.Format(format, args));
        }

        public static void PrintWarningFormatted(string format, params object[] args)
        {
            Print(string.Format(format, args), LogType.Warning);
        }

        public static void PrintSyntaxError(ConCommand command, string usage)
        {
            Print(string.Format("Usage: {0} {1}", command.Name, usage), LogType.Warning);
        }

        /// <summary>
        /// Runs one console line: "name [args...]" (arguments may be double-quoted).
        /// </summary>
        public static void Execute(string line)
        {
            // Tokens are either double-quoted runs or runs of non-space characters, with the
            // quotes removed. Example: say "hello world" x gives say, hello world and x. Writing
            // "" gives an empty token.
            var tokens = Regex.Matches(line ?? string.Empty, "\"([^\"]*)\"|(\\S+)")
                .Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            if (tokens.Length == 0)
                return;

            // Static command fields exist only once their type's static constructor has run, so
            // the scan has to come before the name lookup.
            EnsureInitialized();
            var name = tokens[0];
            var args = tokens.Skip(1).ToArray();
            object item;
            if (!registry.TryGetValue(name, out item))
            {
                Print("Unknown command: " + name, LogType.Warning);
                return;
            }

            // With no arguments, a variable's value is printed. Otherwise the arguments are joined
            // with single spaces and parsed; the new value is printed, or a warning if the text
            // does not parse.
            var conVar = item as ConVar;
            if (conVar == null)
            {
                // Commands flagged Cheat run only while sv_cheats is on.
                if ((((ConCommand) item).Flags & ConFlags.Cheat) != 0 && !GameMode.ConVarCheats.Value)
                {
                    Print(name + " is a cheat command: set sv_cheats 1 first.", LogType.Warning);
                    return;
                }
                try
                {
                    ((ConCommand) item).Execute(args);
                }
                catch (Exception e)
                {
                    // An exception thrown by a command is printed as an error, so the console
                    // keeps running.
                    Print(string.Format("{0}: {1}", name, e), LogType.Error);
                }
            }
            else if (args.Length == 0)
                PrintFormatted("{0} = {1}", conVar.Name, conVar.ValueString);
            else if (conVar.TrySetValue(string.Join(" ", args)))
                PrintFormatted("{0} = {1}", conVar.Name, conVar.ValueString);
            else
                PrintWarningFormatted("Invalid value for {0}: {1}", conVar.Name, string.Join(" ", args));
        }

        /// <summary>
        /// Runs the static constructors of every type that declares a static command or variable.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (isInitialized)
                return;
            // The flag is set before the scan, so the scan runs once even if it is entered again
            // or fails partway. Assemblies loaded after it are never scanned.
            isInitialized = true;

            var own = typeof(Console).Assembly;
            var ownName = own.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only this assembly and assemblies that reference it by name can declare
                // commands, so all others are skipped.
                if (assembly != own && assembly.GetReferencedAssemblies().All(r => r.Name != ownName))
                    continue;

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // If some types fail to load, the scan carries on with the ones that did load.
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types)
                {
                    // Open generic types cannot have their static constructors run. A type
                    // qualifies only through static fields it declares itself that are typed as a
                    // command or a variable.
                    if (type.ContainsGenericParameters || !type.GetFields(BindingFlags.Static | BindingFlags.Public |
                            BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(f =>
                            typeof(ConCommand).IsAssignableFrom(f.FieldType) || typeof(ConVar).IsAssignableFrom(f.FieldType)))
                        continue;
                    try
                    {
                        // Running the static constructor creates those field values, and their
                        // constructors register them.
                        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    }
                    catch (Exception e)
                    {
                        // A type whose static constructor throws is logged and skipped, and the
                        // scan continues.
                        Debug.LogWarningFormat("Console: could not initialise {0}: {1}", type, e.Message);
                    }
                }
            }
        }
    }
}
