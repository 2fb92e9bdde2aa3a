// Stand-in for the outside library Lostinet (Lostinet.Data.IDbScopeProvider), written from what
// the program calls.
namespace Lostinet.Data
{
    /// <summary>
    /// Gives a DbScope the connection its commands run on. DbScopeConnection implements it by
    /// returning itself.
    /// </summary>
    public interface IDbScopeProvider
    {
        DbScopeConnection GetDbScopeConnection();
    }
}
