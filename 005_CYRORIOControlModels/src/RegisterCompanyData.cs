/*
 * Registration payload: one company Guid plus an array of profile Guids.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class RegisterCompanyData
	{
		public Guid CompanyGuid { get; set; }
		public Guid[] ProfileGuids { get; set; }
	}
}
