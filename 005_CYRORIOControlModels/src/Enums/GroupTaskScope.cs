/*
 * Defines three scope options with explicit integer values zero through two.
 */
namespace CYRORIO.Control.Models.Enums
{
    public enum GroupTaskScope
    {
        AllComputers = 0,
        IncludeFromCompanies = 1,
        IncludeComputersExplicit = 2,
    }
}
