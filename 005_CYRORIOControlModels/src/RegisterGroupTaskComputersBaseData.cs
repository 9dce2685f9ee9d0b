/*
 * Generic computer list with an AllComputers flag; T chooses the entry type.
 */
namespace CYRORIO.Control.Models
{
	public abstract class RegisterGroupTaskComputersBaseData<T> where T : RegisterGroupTaskComputerData
	{
		public bool AllComputers { get; set; }
		public T[] Computers { get; set; }
	}
}
