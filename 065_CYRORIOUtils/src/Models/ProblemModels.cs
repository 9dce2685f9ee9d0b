using System.Net;
using CYRORIO.Utils.Exceptions;

namespace CYRORIO.Utils.Models;

public class SolutionError
{
}

public class CustomProblemDetails
{
    public int Code { get; set; }
    public string Status { get; set; }
    public string Type { get; set; }
    public string Title { get; set; }
    public string Detail { get; set; }
    public string Origin { get; set; }
    public string StackTrace { get; set; }
    public string Instance { get; set; }
    public ProblemPriority Priority { get; set; }
    public ProblemKnownType KnownType { get; set; }
    public string Kbid { get; set; }
    public List<SolutionError> Solutions { get; set; }

    public ProblemException CreateProblemException()
    {
        HttpStatusCode? status = int.TryParse(Status, out var s) ? (HttpStatusCode)s : null;
        var ex = new ProblemException(Code, Type, Title, status, Detail, Origin, Instance, Priority, KnownType, Kbid, Solutions);
        if (!string.IsNullOrEmpty(StackTrace))
        {
            ex.SetStackTrace(StackTrace);
        }
        return ex;
    }
}

public class CustomProblemErrors
{
    public CustomProblemDetails[] Errors { get; set; }
}

/// <summary>Error body with an errorCode field (see HttpHelper.ReadKVPs).</summary>
public class ErrorData
{
    public string ErrorCode { get; set; }
    public string Message { get; set; }

    public override string ToString() => string.IsNullOrEmpty(Message) ? ErrorCode : $"{ErrorCode}: {Message}";
}

public sealed class StreamData : IDisposable
{
    public StreamData(Stream stream, HttpResponseMessage response)
    {
        Stream = stream;
        Response = response;
    }

    public Stream Stream { get; }
    public HttpResponseMessage Response { get; }

    public void Dispose()
    {
        Stream?.Dispose();
        Response?.Dispose();
    }
}
