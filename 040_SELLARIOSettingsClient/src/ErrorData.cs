/*
 * Carries the code, type, title and detail read from an error response body.
 */
using System;

namespace SELLARIO.Settings.Client
{
	class ErrorData
	{
		public int Code { get; set; }
		public string Type { get; set; }
		public string Title { get; set; }
		public string Detail { get; set; }
	}
}
