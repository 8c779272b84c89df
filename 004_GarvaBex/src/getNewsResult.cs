/*
 * News results; Success is 0, and the failure cases follow it.
 */
namespace GarvaBex
{
    public enum GetNewsResult { Success, IdIsMissing, NoNews, UnknownError };
}
