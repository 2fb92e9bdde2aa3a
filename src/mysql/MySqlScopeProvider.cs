using Lostinet.Data;

namespace Front.mysql
{
        /// <summary>
        /// Hands out the MySqlScopeConnection that a MySqlScope runs its commands on.
        /// </summary>
        public interface MySqlScopeProvider : IDbScopeProvider
        {
                MySqlScopeConnection GetScopeConnection();
        }
}
