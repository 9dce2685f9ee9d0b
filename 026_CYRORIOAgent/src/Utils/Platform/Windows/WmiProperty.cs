namespace CYRORIO.Utils.Platform.Windows
{
    public class WmiProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
