/*
 * Zip entry whose content is an in-memory byte array. The string constructor stores the text UTF-8
 * encoded, without a byte-order mark.
 */
namespace CYRORIO.Utils.Helpers.Zip;

public class DataZipEntry : BaseZipEntry
{
    private byte[] _data;

    public DataZipEntry(string name, byte[] data) : base(name)
    {
        Data = data;
    }

    public DataZipEntry(string name, string data) : this(name, System.Text.Encoding.UTF8.GetBytes(data))
    {
    }

    public byte[] Data
    {
        get => _data;
        private set => _data = value;
    }
}
