namespace CYRORIO.Plugin.Manager.Models
{
    public class ScheduleTaskSettings
    {
        /// <summary>
        /// Время задержки выполнения задачи в секундах
        /// </summary>
        public int DelayTimeInSeconds { get; set; } = 0;
        /// <summary>
        /// Дедлайн до которого может выполняться задача в секундах. Рассчитывается с момента выбора ее к выполнению 
        /// </summary>
        public int DeadLineInSeconds { get; set; }
    }
}
