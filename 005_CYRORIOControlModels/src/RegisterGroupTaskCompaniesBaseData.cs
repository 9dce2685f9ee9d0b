/*
 * Generic holder for a company array; T chooses plain or extended entries.
 */
namespace CYRORIO.Control.Models
{
	public abstract class RegisterGroupTaskCompaniesBaseData<T> where T : RegisterGroupTaskCompanyData
	{
		public T[] Companies { get; set; }
	}
}
