// Stand-in for Unity's Input System actions: an asset of action maps, actions that can be switched
// on and off, and bindings whose override stands beside the asset's own path.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> _maps = new List<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(_maps);

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap { name = name };
            _maps.Add(map);
            return map;
        }

        /// <summary>
        /// Only a map's name is matched here; Unity's FindActionMap also accepts the map's id.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            _maps.Find(m => m.name == nameOrId) ?? (throwIfNotFound ? throw new ArgumentException("no action map " + nameOrId) : null);

        /// <summary>An action by "Map/Action".</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // A name with no slash finds nothing here and gives null, or throws when asked to,
            // while Unity's FindAction also takes a bare action name and searches every map for
            // it, and accepts an action's id.
            int slash = actionNameOrId.IndexOf('/');
            InputAction action = slash < 0 ? null
                : FindActionMap(actionNameOrId.Substring(0, slash))?.actions.FirstOrDefault(a => a.name == actionNameOrId.Substring(slash + 1));
            return action ?? (throwIfNotFound ? throw new ArgumentException("no action " + actionNameOrId) : null);
        }
    }

    public sealed class InputActionMap : Il2CppObjectBase
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public string name { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(_actions);

        public InputAction AddAction(string name)
        {
            var action = new InputAction { name = name };
            _actions.Add(action);
            return action;
        }
    }

    /// <summary>
    /// One binding of an action. A class here, so that an override changes the binding in place; path
    /// stays the asset's own.
    /// </summary>
    public sealed class InputBinding
    {
        public string name { get; internal set; }
        public string path { get; internal set; }
        public string overridePath { get; internal set; }
        public bool isComposite { get; internal set; }
        public bool isPartOfComposite { get; internal set; }
    }

    public sealed class InputAction : Il2CppObjectBase
    {
        private readonly List<InputBinding> _bindings = new List<InputBinding>();

        public string name { get; internal set; }
        public bool enabled { get; private set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(_bindings);

        /// <summary>
        /// Here Enable and Disable only set the flag; in Unity, enabling an action also resolves
        /// its bindings and starts it listening to its controls.
        /// </summary>
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public void AddBinding(string path) => _bindings.Add(new InputBinding { path = path });

        /// <summary>A composite's head; its parts follow with With.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            _bindings.Add(new InputBinding { name = composite, path = composite, isComposite = true });
            return new CompositeSyntax(this);
        }

        public void ApplyBindingOverride(int bindingIndex, string path) => _bindings[bindingIndex].overridePath = path;

        public void RemoveBindingOverride(int bindingIndex) => _bindings[bindingIndex].overridePath = null;

        public sealed class CompositeSyntax
        {
            private readonly InputAction _action;

            internal CompositeSyntax(InputAction action) { _action = action; }

            public CompositeSyntax With(string name, string path)
            {
                _action._bindings.Add(new InputBinding { name = name, path = path, isPartOfComposite = true });
                return this;
            }
        }
    }
}
