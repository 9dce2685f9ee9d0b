namespace SELLARIO.Settings.Common
{
    /// <summary>
    /// Explicit values 0–2 keep stored or serialized ownership stable; reordering or renumbering
    /// members would change what saved settings mean.
    /// </summary>
    public enum CustomSettingsOwnership
    {
        /// <summary>
        /// Settings available for all the system.
        /// </summary>
        Global = 0,

        /// <summary>
        /// Settings available for a company or business.
        /// </summary>
        Company = 1,

        /// <summary>
        /// Settings available for a specific computer inside a company.
        /// </summary>
        Computer = 2
    }
}
