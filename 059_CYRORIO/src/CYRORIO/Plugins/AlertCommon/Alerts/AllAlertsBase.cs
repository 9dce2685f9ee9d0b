/*
 * Applies the same parameterless method, looked up by name through reflection, to every object the
 * derived class yields, so alerts of unrelated types can be loaded, saved or have their new state
 * cleared in one pass.
 */
using System.Collections;
using CYRORIO.Root;

namespace CYRORIO.Plugins.AlertCommon.Alerts
{
    public abstract class AllAlertsBase : Common
    {
        protected abstract IEnumerable<object> AsEnumerable();

        public AllAlertsBase(Common common)
            : base(common)
        { }

        public void Load()
        {
            foreach (var alert in this.AsEnumerable())
            {
                try
                {
                    // An object without a public Load is skipped by the null-conditional call;
                    // ambiguous overloads, a wrong parameter count or an exception thrown inside
                    // Load all surface here and are logged, so the loop moves on to the next
                    // alert.
                    alert.GetType()
                        .GetMethod("Load")
                        ?.Invoke(alert, null);
                }
                catch (Exception exc)
                {
                    this.Error(exc);
                }
            }
        }

        public void Save()
        {
            foreach (var alert in this.AsEnumerable())
            {
                try { 
                    alert.GetType()
                        .GetMethod("Save")
                        ?.Invoke(alert, null);
                }
                catch (Exception exc)
                {
                    this.Error(exc);
                }
            }
        }

        public void DisableIsNewState()
        {
            foreach(var alert in this.AsEnumerable())
            {
                alert.GetType()
                    .GetMethod("DisableIsNewState")
                    ?.Invoke(alert, null);
            }
        }
    }
}
