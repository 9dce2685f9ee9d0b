/*
 * Holds an execute delegate together with a can-execute function and shortcut key settings as
 * public members.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

namespace TorbeRo.Shared.WPF
{
    [Obfuscation()]
    public class ParamCommand
    {
        public Func<bool> _canExecute;
        public Key _shortcutKey;
        public ModifierKeys _shortcutModifierKeys;

        public Action<object> Execute { get; set; }
    }
}
