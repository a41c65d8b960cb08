/*
 * LoginAgent casts parsed portal access levels 0, 1, 2 to these.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public enum AgentAccessLevel
    {
        MyWallet,
        MyTeam,
        All
    }
}
