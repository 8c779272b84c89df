/*
 * Lists how sent data is chosen: last, minimum, maximum or average.
 */
namespace GarvaBex
{
    public enum SendDataType { Last,Min,Max,Average }
}
