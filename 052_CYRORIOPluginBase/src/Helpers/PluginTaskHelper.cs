using CYRORIO.Plugin.Base.Models;
using System.Reflection;

namespace CYRORIO.Plugin.Base.Helpers
{
    /// <summary>
    /// Calls the public static SetContext, Load and Unload methods of a task type by name through
    /// reflection, so a task type does not need to implement an interface to have them called.
    /// </summary>
    public static class PluginTaskHelper
    {
        /// <summary>
        /// Set the context of a task method bypassing its interface
        /// Normally used when you don't have the interface available but you need to create an instance of a Plugin task
        /// </summary>
        /// <typeparam name="T">Type of the implemention of the task that is being set</typeparam>
        /// <param name="value"></param>
        /// <returns>
        /// True if the static method SetContext was found and executed correctly.
        /// False if the static method SetContext wasn't found on the implementation provided.
        /// </returns>
        public static bool SetContext<T>(Interfaces.IPluginTaskContext value) where T : PluginTaskBase => SetContext(typeof(T), value);

        /// <summary>
        /// Set the context of a task method bypassing its interface
        /// Normally used when you don't have the interface available but you need to create an instance of a Plugin task
        /// </summary>
        /// <param name="type">Type of the implemention of the task that is being set</param>
        /// <param name="value"></param>
        /// <returns>
        /// True if the static method SetContext was found and executed correctly.
        /// False if the static method SetContext wasn't found on the implementation provided.
        /// </returns>
        public static bool SetContext(Type type, Interfaces.IPluginTaskContext value)
        {
            // FlattenHierarchy also finds a public static SetContext declared on a base class, so
            // a method inherited from PluginTaskBase counts as found.
            var targetMethod = type.GetMethod(nameof(SetContext), BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (targetMethod == null)
            {
                // Returns false only when no method of that name exists; a method with the wrong
                // parameters still counts as found and fails at Invoke.
                return false;
            }

            // Any exception thrown inside the task method reaches the caller wrapped in
            // TargetInvocationException; GetMethod also throws AmbiguousMatchException if more
            // than one overload has this name.
            targetMethod.Invoke(null, new object[] { value });
            return true;
        }

        /// <summary>
        /// Loads the initial task before the service starts, it will be ran only once when this service starts
        /// So, It should include OneTime task and file caches that will be used along the different schedule tasks
        /// This method will suppress exceptions when the method task does not exists on the provided type
        /// </summary>
        /// <typeparam name="T">Type of the implemention of the task that is being set</typeparam>
        /// <returns>
        /// True if the static method Load was found and executed correctly.
        /// False if the static method Load wasn't found on the implementation provided.
        /// </returns>
        public static bool Load<T>() where T : PluginTaskBase => Load(typeof(T), default);

        /// <summary>
        /// Loads the initial task before the service starts, it will be ran only once when this service starts
        /// So, It should include OneTime task and file caches that will be used along the different schedule tasks
        /// This method will suppress exceptions when the method task does not exists on the provided type
        /// </summary>
        /// <param name="type">Type of the implemention of the task that is being set</param>
        /// <returns>
        /// True if the static method Load was found and executed correctly.
        /// False if the static method Load wasn't found on the implementation provided.
        /// </returns>
        public static bool Load(Type type, CancellationToken cancellationToken = default)
        {
            // The generic Load<T> passes default, which is CancellationToken.None, so the task
            // cannot be cancelled when loaded that way.
            var targetMethod = type.GetMethod(nameof(Load), BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (targetMethod == null)
            {
                return false;
            }

            // The token is boxed into the argument array, so the target Load has to take exactly
            // one CancellationToken parameter or Invoke throws.
            targetMethod.Invoke(null, new object[] { cancellationToken });
            return true;
        }

        /// <summary>
        /// Calls the unloaded task so the task can garbage collect things before the plugin unloads
        /// This method will suppress exceptions when the method Unload does not exists on the provided type
        /// </summary>
        /// <typeparam name="T">Type of the implemention of the task that is being set</typeparam>
        /// <returns>
        /// True if the static method Unloaded was found and executed correctly.
        /// False if the static method Unloaded wasn't found on the implementation provided.
        /// </returns>
        public static bool Unload<T>() where T : PluginTaskBase => Unload(typeof(T));

        /// <summary>
        /// Calls the unloaded task so the task can garbage collect things before the plugin unloads
        /// This method will suppress exceptions when the method Unload does not exists on the provided type
        /// </summary>
        /// <param name="type">Type of the implemention of the task that is being set</param>
        /// <returns>
        /// True if the static method Unloaded was found and executed correctly.
        /// False if the static method Unloaded wasn't found on the implementation provided.
        /// </returns>
        public static bool Unload(Type type)
        {
            var targetMethod = type.GetMethod(nameof(Unload), BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (targetMethod == null)
            {
                return false;
            }

            // The lookup is for the name Unload, not Unloaded, and the target has to take no
            // parameters because an empty argument array is passed.
            targetMethod.Invoke(null, Array.Empty<object>());
            return true;
        }
    }
}
