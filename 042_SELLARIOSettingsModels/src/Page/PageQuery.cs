/*
 * Paging request that defaults to page 1 with 50 items; values are not range-checked here.
 */
namespace SELLARIO.Settings.Models.Page
{
    public class PageQuery
    {
        public int PageSize { get; set; } = 50;
        public int PageNumber { get; set; } = 1;
    }
}
