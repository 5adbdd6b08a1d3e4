/*
 * Describes paging state with page size, page number, page count, row count and a NextPage string.
 */
using System;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class Pagination
    {
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
        public int PageCount { get; set; }
        public int RowCount { get; set; }
        public String NextPage { get; set; }
    }
}
