namespace Front.db
{
    /// <summary>
    /// One fixed condition of a QueryAdapter: ColumnName Operation KeyWord ("=", "like", ...),
    /// joined to the conditions before it with LJFF1 ("AND" / "OR").
    /// </summary>
    public class QueryFind
    {
        public string ColumnName { get; set; }

        public string Operation { get; set; }

        public string KeyWord { get; set; }

        public string LJFF1 { get; set; }
    }
}
