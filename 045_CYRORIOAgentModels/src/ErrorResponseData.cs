/*
 * Defines base reply fields: an Error flag that defaults to false, a 32-bit code and a text.
 */
using System;

namespace CYRORIO.Agent.Models
{
    public class ErrorResponseData
    {
        public bool Error { get; set; } = false;
        public Int32 ErrorCode { get; set; }
        public string ErrorText { get; set; }
    }
}
