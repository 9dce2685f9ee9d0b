/*
 * Carries problem-details fields on an exception: numeric code, type, title, HTTP status, detail,
 * origin, instance, priority, known type, kbid and solutions. Every constructor funnels into the
 * full constructor, which hands the title to the base as the message. It sets each field through a
 * private setter, so the values are fixed after construction. CreateDetails copies them into a
 * CustomProblemDetails for output, and SetStackTrace replaces the stack trace the exception
 * reports.
 */
using System.Net;
using CYRORIO.Utils.Models;

namespace CYRORIO.Utils.Exceptions;

public class ProblemException : Exception
{
    /// <summary>
    /// Holds the stack trace given by SetStackTrace. No constructor sets it, so while it is empty
    /// the base trace is reported.
    /// </summary>
    private string _stackTrace;
    private int _code;
    private HttpStatusCode? _status;
    private string _type;
    private string _title;
    private string _detail;
    private string _origin;
    private string _instance;
    private ProblemPriority _priority;
    private ProblemKnownType _knownType;
    private string _kbid;
    private List<SolutionError> _solutions;

    /// <summary>
    /// Wraps another exception: its message becomes the title and its StackTrace text lands in
    /// Detail. Its InnerException, not the exception itself, becomes the inner exception.
    /// </summary>
    protected ProblemException(Exception ex, string origin = null, ProblemPriority priority = ProblemPriority.Minor, ProblemKnownType knownType = ProblemKnownType.None): 
        this(0, string.Empty, ex.Message, null, ex.StackTrace, origin, null, priority, knownType, null, null, ex.InnerException)
    {
    }
    
    /// <summary>
    /// Resolves to the full constructor with a null status, so the title comes from
    /// SelnezoStrings.ProblemException and every other field is empty or default.
    /// </summary>
    protected ProblemException(): 
        this(0, string.Empty, SelnezoStrings.ProblemException, null, null, null, null, ProblemPriority.Minor, ProblemKnownType.None, null, null)
    {
    }

    public ProblemException(int code, string title, string origin = null, ProblemPriority priority = ProblemPriority.Minor, ProblemKnownType knownType = ProblemKnownType.None, Exception innerException = null): 
        this(code, string.Empty, title, null, null, origin, null, priority, knownType, null, null, innerException)
    {
    }
    
    public ProblemException(string type, string title, string origin = null, ProblemPriority priority = ProblemPriority.Minor, ProblemKnownType knownType = ProblemKnownType.None, Exception innerException = null) : 
        this(0, type, title, null, null, origin, null, priority, knownType, null, null, innerException)
    {
    }
    
    public ProblemException(string type, string title, HttpStatusCode? status, string origin = null, ProblemPriority priority = ProblemPriority.Minor, ProblemKnownType knownType = ProblemKnownType.None, Exception innerException = null) : 
        this(0, type, title, status, null, origin, null, priority, knownType, null, null, innerException)
    {
    }
    
    public ProblemException(string type, string title, string detail, string origin = null, ProblemPriority priority = ProblemPriority.Minor, ProblemKnownType knownType = ProblemKnownType.None, Exception innerException = null) : 
        this(0, type, title, null, detail, origin, null, priority, knownType, null, null, innerException)
    {
    }
    
    public ProblemException(int code, string type, string title, string detail = null, string origin = null , string instance = null, ProblemPriority priority = ProblemPriority.Minor, ProblemKnownType knownType = ProblemKnownType.None, string kbid = null, List<SolutionError> solutions = null, Exception innerException = null) : 
        this(code, type, title, null, detail, origin,instance,priority,knownType, kbid, solutions, innerException)
    {
    }

    /// <summary>
    /// Every other constructor chains to this one. base(title, ...) makes Message equal the title,
    /// and a null status means no HTTP code is reported.
    /// </summary>
    public ProblemException(int code, string type, string title, HttpStatusCode? status, string detail = null,  string origin = null, string instance = null, ProblemPriority priority = ProblemPriority.Minor, ProblemKnownType knownType = ProblemKnownType.None, string kbid = null, List<SolutionError> solutions = null, Exception innerException = null) : base(title, innerException)
    {
        Code = code;
        Status = status;
        Type = type;
        Title = title;
        Detail = detail;
        Origin = origin;
        Instance = instance;
        Priority = priority;
        KnownType = knownType;
        Kbid = kbid;
        Solutions = solutions;
    }

    public int Code { 
        get => _code;
        private set => _code = value; }

    public HttpStatusCode? Status
    {
        get => _status;
        private set => _status = value;
    }

    public string Type
    {
        get => _type;
        private set => _type = value;
    }

    public string Title { 
        get => _title;
        private set => _title = value; }

    public string Detail { 
        get => _detail;
        private set => _detail = value; }

    public string Origin
    {
        get => _origin;
        private set => _origin = value;
    }

    public override string StackTrace
    {
        get
        {
            // An empty string counts as unset, so null or "" falls back to the runtime trace,
            // which is null for an exception that was never thrown.
            if (!string.IsNullOrEmpty(_stackTrace))
            {
                return _stackTrace;
            }
            
            return base.StackTrace;
        }
    }

    public string Instance
    {
        get => _instance;
        private set => _instance = value;
    }

    public ProblemPriority Priority
    {
        get => _priority;
        private set => _priority = value;
    }

    public ProblemKnownType KnownType
    {
        get => _knownType;
        private set => _knownType = value;
    }

    public string Kbid
    {
        get => _kbid;
        private set => _kbid = value;
    }

    public List<SolutionError> Solutions
    {
        get => _solutions;
        private set => _solutions = value;
    }

    public CustomProblemDetails CreateDetails(bool stackTrace = true) 
    {
        // Status is rendered as its numeric value in text, e.g. HttpStatusCode.NotFound gives
        // "404", or null when unset. Passing false for stackTrace leaves StackTrace null; every
        // other field is passed over as held.
        return new CustomProblemDetails()
        {
            Code = Code,
            Status = Status.HasValue ? ((int)Status.Value).ToString() : null,
            Type = Type,
            Title = Title,
            Detail = Detail,
            Origin = Origin,
            StackTrace = stackTrace ? StackTrace : null,
            Instance = Instance,
            Priority = Priority,
            KnownType = KnownType,
            Kbid = Kbid,
            Solutions = Solutions
        };
    }
    
    /// <summary>
    /// Setting null or empty makes StackTrace return the base trace again.
    /// </summary>
    public void SetStackTrace(string value)
    {
        _stackTrace = value;
    }
}
