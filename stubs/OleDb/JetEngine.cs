// Stand-in: the JRO.JetEngine interface (Jet Replication Objects) that the code types a local as.
namespace JRO
{
    public interface JetEngine
    {
        void CompactDatabase(string SourceConnection, string Destconnection);
    }
}
