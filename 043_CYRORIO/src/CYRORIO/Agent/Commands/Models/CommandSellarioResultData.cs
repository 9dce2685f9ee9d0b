/*
 * Holds a command result code and message in mirrored fields and properties. SetData fills both
 * pairs. Failure sets code 1 on both but only the ErrorMessage property, and Success leaves zeros
 * and nulls.
 */
namespace CYRORIO.Agent.Commands.Models;

public class CommandSellarioResultData
{
    public int ErrorCode;
    public string ErrorDetails;

    public int ResultCode { get; set; }
    public string ErrorMessage { get; set; }
    
    public void SetData(int code, string message)
    {
        ErrorCode = ResultCode = code;
        ErrorDetails = ErrorMessage = message;
    }
    
    public static CommandSellarioResultData Success() => new();

    public static CommandSellarioResultData Failure(string errorMessage) => new()
    {
        ErrorCode = 1,
        ResultCode = 1,
        ErrorMessage = errorMessage
    };
}
