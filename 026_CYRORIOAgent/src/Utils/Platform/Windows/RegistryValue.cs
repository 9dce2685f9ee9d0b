namespace CYRORIO.Utils.Platform.Windows
{
    public class RegistryValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
