/*
 * Carries the parts of a paged query (table, id field, field list, join, where and sort clauses
 * with their parameter tables) plus the paging position.
 */
namespace Dornelor
{
    /// <summary>
    /// 分页查询条件
    /// </summary>
    public class PagedQuery
    {
        public string IdField { get; set; }

        public string FieldIDS { get; set; }

        public string JoinStr { get; set; }

        public string TableName { get; set; }

        public string SortClause { get; set; }

        public string WhereClause { get; set; }

        public string TMPWhereClause { get; set; }

        /// <summary>
        /// Defaults are PageIndex 1 and PageSize 10. The parameter tables start empty rather than
        /// null, so callers can add to them directly.
        /// </summary>
        public int PageIndex { get; set; } = 1;

        public int PageSize { get; set; } = 10;

        /// <summary>
        /// 当前页的记录数
        /// </summary>
        public int PageRecordCount { get; set; }

        public NHashtable ParamList { get; set; } = new NHashtable();

        public NHashtable TMPParamList { get; set; } = new NHashtable();
    }
}
