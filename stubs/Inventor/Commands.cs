// Plain stand-in for the CAD host's command manager and its control definitions (namespace
// Inventor). What a command does is a handler that the host side sets.
using System;
using System.Collections.Generic;

namespace Inventor
{
    public class CommandManager
    {
        public ControlDefinitions ControlDefinitions { get; } = new ControlDefinitions();
    }

    public class ControlDefinitions
    {
        private readonly Dictionary<string, ControlDefinition> m_definitions = new Dictionary<string, ControlDefinition>();

        public ControlDefinition this[string internalName]
        {
            get { return m_definitions.TryGetValue(internalName, out ControlDefinition def) ? def : null; }
            set { m_definitions[internalName] = value; }
        }
    }

    public class ControlDefinition
    {
        public bool Enabled { get; set; }
        public Action OnExecute { get; set; }

        public void Execute2(bool synchronous)
        {
            OnExecute?.Invoke();
        }
    }
}
