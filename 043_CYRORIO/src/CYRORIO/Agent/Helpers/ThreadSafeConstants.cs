namespace CYRORIO.Utils.Constants
{
    /// <summary>Storage container SQL (parameterised), its parameter names, and the agent's fixed file names.</summary>
    public static class ThreadSafeConstants
    {
        public const string SqliteProviderKey = "Microsoft.Data.Sqlite";
        public const string SqliteConnectionStringPrefix = "Data Source=";
        public const string KeyParameterName = "$key";
        public const string DataParameterName = "$data";
        public const string IsTemporaryParameterName = "$isTemporary";
        public const string CreateTableQueryText = "CREATE TABLE IF NOT EXISTS Storage (Key TEXT PRIMARY KEY, Data TEXT NULL, IsTemporary INTEGER NOT NULL)";
        public const string LoadDataQueryText = "SELECT Key, Data, IsTemporary FROM Storage";
        public const string InsertDataQueryText = "INSERT INTO Storage (Key, Data, IsTemporary) VALUES ($key, $data, $isTemporary)";
        public const string UpdateDataQueryText = "UPDATE Storage SET Data = $data, IsTemporary = $isTemporary WHERE Key = $key";
        public const string DeleteDataQueryText = "DELETE FROM Storage WHERE Key = $key";
        public const string True = "True";
        public const string DeleteFileHelperKey = "DeleteFileHelper";
        public const string ProgramDataRmFolderName = "rm";
        public const string FatalDeleteFileName = "df.dat";
        public const string RmFileLockedText = "File is locked: ";
    }
}
