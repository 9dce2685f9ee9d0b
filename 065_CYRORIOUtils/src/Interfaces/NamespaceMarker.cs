namespace CYRORIO.Utils.Interfaces
{
    // Imported by 055 with nothing used from it; a namespace exists for other assemblies only with a type in it.
    internal static class NamespaceMarker
    {
    }
}
