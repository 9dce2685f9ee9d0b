/*
 * Forwards force requests to one of two targets chosen by the constructor used: an untyped object
 * called through dynamic binding, or a typed IScheduleTaskManager.
 */
using CYRORIO.Plugin.Base.Interfaces;

namespace CYRORIO.Plugin.Base.Wrappers
{
    public class ScheduleTaskManagerWrapper : IScheduleTaskManager
    {
        /// <summary>
        /// Calls on this field bind at run time, so a missing Force or ForceAll member fails only
        /// when invoked.
        /// </summary>
        private readonly dynamic _scheduleTaskManagerWrapper;
        private readonly IScheduleTaskManager _scheduleTaskManager;

        public ScheduleTaskManagerWrapper(object scheduleTaskManagerWrapper)
        {
            _scheduleTaskManagerWrapper = scheduleTaskManagerWrapper;
        }

        public ScheduleTaskManagerWrapper(IScheduleTaskManager scheduleTaskManager)
        {
            _scheduleTaskManager = scheduleTaskManager;
        }

        public void Force(string pluginName)
        {
            // The dynamic target wins whenever set; the typed manager is used otherwise.
            if (_scheduleTaskManagerWrapper != null)
            {
                _scheduleTaskManagerWrapper.Force(pluginName);
                return;
            }
            
            _scheduleTaskManager.Force(pluginName);
        }

        public void ForceAll()
        {
            if (_scheduleTaskManagerWrapper != null)
            {
                _scheduleTaskManagerWrapper.ForceAll();
                return;
            }
            
            _scheduleTaskManager.ForceAll();
        }
    }
}
