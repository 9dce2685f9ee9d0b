namespace CYRORIO.DataProvider.Services;

public interface ISettings
{
    string this[string index] { get; }
}
