/*
 * Wraps an execute delegate, an optional can-execute predicate and an optional key gesture as a
 * WPF command. Both short constructors fill a CustomCommandParameters object and chain to the
 * constructor that takes it, which builds the gesture and stores the predicate. Enabled state is
 * requeried through CommandManager, and Execute and CanExecute only call the stored delegates.
 */
using System;
using System.Windows.Input;
using System.Reflection;

namespace TorbeRo.Shared.WPF
{
    [Obfuscation()]
    public class CustomCommand : ICommand
    {
        private readonly Func<object, bool> m_canExecuteMethod = null;

        public Action<object> ExecuteMethod { get; set; }
        public KeyGesture Gesture { get; set; }

        /// <summary>
        /// Returns the gesture's display text for the current UI culture, for example for a menu
        /// shortcut column, or an empty string when no shortcut was given.
        /// </summary>
        public string GestureText
        {
            get {
                if (Gesture != null)
                {
                    return Gesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture);                    
                }
                return string.Empty;                    
            }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            if (m_canExecuteMethod == null) return true;
            return m_canExecuteMethod(parameter);
        }

        /// <summary>
        /// Handlers go straight to CommandManager.RequerySuggested, so bound controls re-check
        /// CanExecute whenever WPF suggests a requery rather than on any signal from this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            // A missing execute delegate makes Execute a silent no-op.
            if (ExecuteMethod == null) return;
            ExecuteMethod(parameter);
        }

        public CustomCommand(Action<object> executeMethod)
            : this (new CustomCommandParameters()
            {
                ExecuteMethod = executeMethod
            })
        {
        }

        public CustomCommand(Action<object> executeMethod, Key shortcutKey, ModifierKeys shortcutModifierKeys)
            : this (new CustomCommandParameters()
            {
                ExecuteMethod = executeMethod,
                ShortcutKey = shortcutKey,
                ShortcutModifierKeys = shortcutModifierKeys
            })
        {
        }

        public CustomCommand(CustomCommandParameters parameters)
        {
            ExecuteMethod = parameters.ExecuteMethod;
            // Key.None is the default, so a gesture is only built when a shortcut key was set.
            if (parameters.ShortcutKey != Key.None)
            {
                Gesture = new KeyGesture(parameters.ShortcutKey, parameters.ShortcutModifierKeys);
            }
            if (parameters.CanExecuteMethod != null)
            {
                m_canExecuteMethod = parameters.CanExecuteMethod;
            }                
        }
    }

    [Obfuscation()]
    public class CustomCommandParameters
    {
        public Action<object> ExecuteMethod { get; set; }
        public Key ShortcutKey { get; set; }
        public ModifierKeys ShortcutModifierKeys { get; set; }
        public Func<object, bool> CanExecuteMethod { get; set; }
    }
}
