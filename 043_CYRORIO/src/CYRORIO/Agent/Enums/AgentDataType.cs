namespace CYRORIO.Agent.Enums
{
    /// <summary>
    /// Тип данных на сервере
    /// </summary>
    public enum AgentDataType
    {
        /// <summary>
        /// Данные для таблицы StatData
        /// </summary>
        StatData,
        /// <summary>
        /// Данные для таблицы GroupTask
        /// </summary>
        GroupTaskData
    }
}
