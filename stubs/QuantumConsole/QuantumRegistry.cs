// Stand-in for Quantum Console's command registry (QFSW.QC.QuantumRegistry): scans the loaded assemblies for [Command] members, honouring every IQcScanRule, and runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QFSW.QC.Utilities;

namespace QFSW.QC
{
    public static class QuantumRegistry
    {
        private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        private static Dictionary<string, List<CommandData>> _commands;

        /// <summary>Runs one command line and returns each target's result (none for a void member or a set).</summary>
        internal static List<object> InvokeCommand(string commandText)
        {
            List<string> tokens = TextProcessing.SplitTokens(commandText);
            var results = new List<object>();
            if (tokens.Count == 0)
            {
                return results;
            }

            _commands ??= ScanLoadedAssemblies();
            string name = tokens[0];
            string[] arguments = tokens.Skip(1).ToArray();
            if (!_commands.TryGetValue(name, out List<CommandData> overloads))
            {
                throw new ArgumentException($"No command with the name '{name}' was found.");
            }
            CommandData command = overloads.FirstOrDefault(c => c.Accepts(arguments.Length));
            if (command == null)
            {
                throw new ArgumentException($"No overload of '{name}' takes {arguments.Length} argument(s). {string.Join(" ", overloads.Select(c => c.Description))}");
            }

            object[] values = command.ParseArguments(arguments);
            if (command.IsStatic)
            {
                results.Add(command.Invoke(null, values));
                return results;
            }

            // Quantum Console picks a command's objects by its MonoTargetType, which by default is
            // Single, the first instance found. This stub has no target type: it runs the command
            // on every live object of the declaring type and returns one result for each.
            UnityEngine.Object[] targets = UnityEngine.Object.FindObjectsOfType(command.Member.DeclaringType);
            if (targets.Length == 0)
            {
                throw new InvalidOperationException($"No live object of type '{command.Member.DeclaringType.Name}' for the command '{name}'.");
            }
            foreach (UnityEngine.Object target in targets)
            {
                results.Add(command.Invoke(target, values));
            }
            return results;
        }

        private static Dictionary<string, List<CommandData>> ScanLoadedAssemblies()
        {
            var commands = new Dictionary<string, List<CommandData>>(StringComparer.OrdinalIgnoreCase);
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(CanDeclareCommands).ToArray();
            List<IQcScanRule> rules = assemblies.SelectMany(LoadableTypes)
                .Where(t => typeof(IQcScanRule).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (IQcScanRule)Activator.CreateInstance(t))
                .ToList();

            foreach (Assembly assembly in assemblies.Where(a => Accepts(rules, a)))
            {
                foreach (Type type in LoadableTypes(assembly).Where(t => !t.ContainsGenericParameters && Accepts(rules, t)))
                {
                    foreach (MemberInfo member in type.GetMembers(MemberFlags))
                    {
                        foreach (CommandAttribute attribute in member.GetCustomAttributes<CommandAttribute>())
                        {
                            CommandData command = Accepts(rules, member) ? CommandData.Create(member, attribute) : null;
                            if (command == null)
                            {
                                continue;
                            }
                            if (!commands.TryGetValue(command.Name, out List<CommandData> overloads))
                            {
                                commands[command.Name] = overloads = new List<CommandData>();
                            }
                            overloads.Add(command);
                        }
                    }
                }
            }
            return commands;
        }

        private static bool Accepts<T>(List<IQcScanRule> rules, T entity) where T : ICustomAttributeProvider
        {
            return rules.All(rule => rule.ShouldScan(entity) == ScanRuleResult.Accept);
        }

        /// <summary>Only this assembly and those referencing it can carry [Command].</summary>
        private static bool CanDeclareCommands(Assembly assembly)
        {
            Assembly own = typeof(CommandAttribute).Assembly;
            return !assembly.IsDynamic && (assembly == own || assembly.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>One registered command: a method (optional parameters may be left out), or a property or field (no argument gets, one sets).</summary>
        private sealed class CommandData
        {
            public string Name;
            public string Description;
            public MemberInfo Member;
            public bool IsStatic;
            private ParameterInfo[] _parameters;
            private Type _valueType;
            private bool _canGet;
            private bool _canSet;

            public static CommandData Create(MemberInfo member, CommandAttribute attribute)
            {
                var command = new CommandData { Member = member, Name = attribute.Alias ?? member.Name };
                string description = attribute.Description ?? member.GetCustomAttribute<CommandDescriptionAttribute>()?.Description;
                switch (member)
                {
                    case MethodInfo method when !method.ContainsGenericParameters:
                        command.IsStatic = method.IsStatic;
                        command._parameters = method.GetParameters();
                        break;
                    case PropertyInfo property:
                        command.IsStatic = (property.GetMethod ?? property.SetMethod).IsStatic;
                        command._valueType = property.PropertyType;
                        command._canGet = property.CanRead;
                        command._canSet = property.CanWrite;
                        break;
                    case FieldInfo field:
                        command.IsStatic = field.IsStatic;
                        command._valueType = field.FieldType;
                        command._canGet = true;
                        command._canSet = !field.IsInitOnly && !field.IsLiteral;
                        break;
                    default:
                        return null;
                }
                if (!command.IsStatic && !typeof(UnityEngine.Object).IsAssignableFrom(member.DeclaringType))
                {
                    return null;
                }
                string signature = command._parameters == null
                    ? $"{command.Name} [{command._valueType.Name}]"
                    : $"{command.Name}({string.Join(", ", command._parameters.Select(p => p.ParameterType.Name + " " + p.Name + (p.IsOptional ? " = " + p.DefaultValue : "")))})";
                command.Description = description == null ? signature : $"{signature}: {description}";
                return command;
            }

            public bool Accepts(int count)
            {
                if (_parameters != null)
                {
                    return count <= _parameters.Length && count >= _parameters.Count(p => !p.IsOptional);
                }
                return (count == 0 && _canGet) || (count == 1 && _canSet);
            }

            public object[] ParseArguments(string[] arguments)
            {
                if (_parameters == null)
                {
                    return arguments.Select(a => QuantumParser.Parse(a, _valueType)).ToArray();
                }
                return _parameters.Select((p, i) => i < arguments.Length ? QuantumParser.Parse(arguments[i], p.ParameterType) : p.DefaultValue).ToArray();
            }

            public object Invoke(object target, object[] values)
            {
                switch (Member)
                {
                    case MethodInfo method:
                        return method.Invoke(target, values);
                    case PropertyInfo property when values.Length == 0:
                        return property.GetValue(target);
                    case PropertyInfo property:
                        property.SetValue(target, values[0]);
                        return null;
                    case FieldInfo field when values.Length == 0:
                        return field.GetValue(target);
                    default:
                        ((FieldInfo)Member).SetValue(target, values[0]);
                        return null;
                }
            }
        }
    }

    public static class QuantumMacros
    {
    }
}
