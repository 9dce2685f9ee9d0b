/*
 * Company reference for a group task: a Guid plus a disabled flag.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskCompanyData
	{
		public Guid CompanyGuid { get; set; }
		public bool Disabled { get; set; }
	}
}
