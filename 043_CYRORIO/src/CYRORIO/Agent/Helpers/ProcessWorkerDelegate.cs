using System.Threading.Tasks;

namespace CYRORIO.Agent.Helpers
{
    /// <summary>
    /// Делегат функции ProcessWorkerActionAsync
    /// </summary>
    public delegate Task<ProcessWorkerActionResult> ProcessWorkerDelegate(int delay);
}
