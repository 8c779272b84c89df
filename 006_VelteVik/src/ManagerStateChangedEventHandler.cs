/*
 * Callback that reports a new manager state together with a VarId and a description string.
 */
namespace VelteVik
{
    public delegate void ManagerStateChangedEventHandler(ManagerState newState, VarId varId, string descr);
}
