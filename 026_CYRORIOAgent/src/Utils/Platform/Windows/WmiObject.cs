namespace CYRORIO.Utils.Platform.Windows
{
    public class WmiObject
    {
        public List<WmiProperty> Properties { get; } = new();
    }
}
