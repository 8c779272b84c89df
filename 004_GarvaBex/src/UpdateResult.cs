namespace GarvaBex
{
    public enum UpdateResult { Undefined, UpdateInstalled, UpdateNotAvailable, UserCancelled, NoAdminRightsGranted, NotEnoughFreeSpace }
}
