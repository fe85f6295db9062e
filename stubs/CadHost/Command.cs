// Stands in for the CAD host program's API: menu macros and interactive commands.
using System;
using System.Collections.Generic;

namespace RootPro.RootProCAD.Command
{
    public delegate void MacroCommandCallback();

    public delegate void CommandBeginEventHandler(object sender, CommandBeginEventArgs e);

    public delegate void CommandParameterChangedEventHandler(object sender, CommandParameterChangedEventArgs e);

    public enum ParameterItemType
    {
        Double
    }

    public enum ParameterValueSaveMode
    {
        ValueSaveNone
    }

    public enum CommandState
    {
        CommandReSet,
        CommandGoBack
    }

    /// <summary>
    /// Registers, starts and ends menu macros and interactive commands.
    /// </summary>
    public sealed class CommandManager
    {
        private readonly Dictionary<string, MacroCommandCallback> macros = new Dictionary<string, MacroCommandCallback>();
        private readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();

        /// <summary>
        /// Host: the command that takes input now, or null.
        /// </summary>
        public Command RunningCommand { get; private set; }

        public void AddMacroCommand(string id, string name, MacroCommandCallback callback)
        {
            macros[id] = callback;
        }

        public void RemoveMacroCommand(MacroCommandCallback callback)
        {
            foreach (KeyValuePair<string, MacroCommandCallback> macro in macros)
            {
                if (macro.Value.Equals(callback))
                {
                    macros.Remove(macro.Key);
                    return;
                }
            }
        }

        public Command AddCommand(string name, string displayName)
        {
            Command command = new Command(displayName);
            commands[name] = command;
            return command;
        }

        public void RemoveCommand(string name)
        {
            commands.Remove(name);
        }

        public void ExecuteCommand(string name)
        {
            RunningCommand = commands[name];
            RunningCommand.Start();
        }

        /// <summary>
        /// Host: a menu pick of the macro.
        /// </summary>
        public void RunMacro(string id)
        {
            macros[id]();
        }

        /// <summary>
        /// Host: ends the running command.
        /// </summary>
        public void EndCommand()
        {
            Command command = RunningCommand;
            RunningCommand = null;
            command.Finish();
        }

        public bool HasMacro(string id)
        {
            return macros.ContainsKey(id);
        }

        public bool HasCommand(string name)
        {
            return commands.ContainsKey(name);
        }
    }

    /// <summary>
    /// An interactive command that asks for its parameters.
    /// </summary>
    public sealed class Command
    {
        public Command(string displayName)
        {
            DisplayName = displayName;
        }

        public event CommandBeginEventHandler Begin;

        public event EventHandler End;

        public event CommandParameterChangedEventHandler ParameterChanged;

        public string DisplayName { get; private set; }

        public ParameterGroupCollection ParameterGroups { get; } = new ParameterGroupCollection();

        public DoubleParameterItem GetParameterItemByID(int id)
        {
            return ParameterGroups.Items[id];
        }

        /// <summary>
        /// Host: types a value, or nothing (null), into a parameter.
        /// </summary>
        public void EnterValue(int parameterID, double? value)
        {
            DoubleParameterItem item = GetParameterItemByID(parameterID);
            item.Enter(value);
            CommandParameterChangedEventArgs e = new CommandParameterChangedEventArgs(parameterID);
            if (ParameterChanged != null)
            {
                ParameterChanged(this, e);
            }
            // Both CommandReSet and CommandGoBack ask for the value again.
            item.Enter(null);
        }

        internal void Start()
        {
            foreach (DoubleParameterItem item in ParameterGroups.Items.Values)
            {
                item.Enter(null);
            }
            if (Begin != null)
            {
                Begin(this, new CommandBeginEventArgs());
            }
        }

        internal void Finish()
        {
            if (End != null)
            {
                End(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The parameter groups of a command, by ID.
    /// </summary>
    public sealed class ParameterGroupCollection
    {
        internal readonly Dictionary<int, DoubleParameterItem> Items = new Dictionary<int, DoubleParameterItem>();

        public void Add(ParameterItemType type, int id, string name)
        {
            Items[id] = new DoubleParameterItem(name);
        }
    }

    /// <summary>
    /// A parameter that takes a floating-point value.
    /// </summary>
    public sealed class DoubleParameterItem
    {
        private double? value;

        public DoubleParameterItem(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Description { get; set; }

        public ParameterValueSaveMode ValueSaveMode { get; set; }

        public bool IsEmpty
        {
            get
            {
                return !value.HasValue;
            }
        }

        public double Value
        {
            get
            {
                return value.Value;
            }
        }

        internal void Enter(double? newValue)
        {
            value = newValue;
        }
    }

    /// <summary>
    /// Raised when a command starts.
    /// </summary>
    public sealed class CommandBeginEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised when a value is typed into a parameter; the handler sets what the command does next.
    /// </summary>
    public sealed class CommandParameterChangedEventArgs : EventArgs
    {
        public CommandParameterChangedEventArgs(int parameterID)
        {
            ParameterID = parameterID;
        }

        public int ParameterID { get; private set; }

        public CommandState CommandState { get; set; }
    }
}
