/*
 * Holds one page of results together with the total count across all pages.
 */
using System;
using System.Collections.Generic;

namespace SELLARIO.Identity.Common.Protocol.Dto
{
    public class PaginatedList<TValue>
    {
        public IReadOnlyList<TValue> Data { get; }

        public int Total { get; }

        public PaginatedList(IReadOnlyList<TValue> data, int total)
        {
            // Null data becomes an empty array; a page larger than total throws, so with empty
            // data any negative total also throws, because 0 is greater than it.
            Data = data ?? Array.Empty<TValue>();
            if (Data.Count > total)
            {
                throw new ArgumentException($"Failed to initialize {nameof(PaginatedList<TValue>)}. Paginate data count ({Data.Count}) can't be more than total count ({total}).");
            }
            Total = total;
        }
    }
}
