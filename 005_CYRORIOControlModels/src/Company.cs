/*
 * Data holder that carries a single company identifier as a Guid.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class Company
	{
		public Guid CompanyGuid { get; set; }
	}
}
