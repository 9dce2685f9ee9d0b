/*
 * A non-generic contract exposes a Data string and two update methods, and a generic one adds a
 * Detail whose type must be a class.
 */
namespace CYRORIO.Alert.Models.Base
{
    public interface IAlertDetailBase
    {
        string Data { get; set; }
        void UpdateData();
        void UpdateDetail();
    }

    public interface IAlertDetailBase<T> : IAlertDetailBase where T : class
    {
        T Detail { get; set; }

    }
}
