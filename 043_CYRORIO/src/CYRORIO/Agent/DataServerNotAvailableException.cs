namespace CYRORIO.Agent
{
    public sealed class DataServerNotAvailableException : Exception
    {
        public DataServerNotAvailableException(string message, Exception innerException) : base(message, innerException) { }

        public string Endpoint { get; set; }
    }
}
