namespace CYRORIO.Stat.Models.Interfaces
{
    public interface ISupportDataDeleted
    {
        bool DataDeleted { get; set; }
    }
}
