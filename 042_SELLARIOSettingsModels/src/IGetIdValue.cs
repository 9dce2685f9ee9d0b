/*
 * Lets a type expose its identifying key as a string.
 */
namespace SELLARIO.Settings.Models
{
    public interface IGetIdValue
    {
        string GetIdValue();
    }
}
