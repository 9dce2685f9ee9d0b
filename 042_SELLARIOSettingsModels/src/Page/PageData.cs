/*
 * One page of results of type T, together with its paging counters.
 */
namespace SELLARIO.Settings.Models.Page
{
    public class PageData<T>
    {
        public int PageNumber { get; set; }

        public int PageSize { get; set; }

        public int PageCount { get; set; }

        public int DataCount { get; set; }

        public T[] Data { get; set; }
    }
}
