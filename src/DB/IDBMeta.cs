namespace DB
{
    // A record of the game database, looked up by id.
    public interface IDBMeta
    {
        int id { get; }
    }

    // Base of the records that carry their id in a field (the data files write "id").
    public abstract class BaseMeta : IDBMeta
    {
        public int id;

        int IDBMeta.id
        {
            get { return id; }
        }
    }
}
