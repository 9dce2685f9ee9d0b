/*
 * Company entry inside a group task: Guid, name and a disabled flag.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class GroupTaskCompany
	{
		public Guid CompanyGuid { get; set; }
		public string Name { get; set; }
		public bool Disabled { get; set; }
	}
}
