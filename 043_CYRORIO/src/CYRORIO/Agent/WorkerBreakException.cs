namespace CYRORIO.Agent
{
    public sealed class WorkerBreakException : Exception
    {
        public WorkerBreakException(string message = null) : base(message) { }
    }
}
