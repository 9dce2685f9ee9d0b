namespace CYRORIO.Utils.Helpers.Zip
{
    public abstract class BaseZipEntry
    {
        protected BaseZipEntry(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
