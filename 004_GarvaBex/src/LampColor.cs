/*
 * Lamp colours; Grey is 0 and so is the default value.
 */
namespace GarvaBex
{
    public enum LampColor { Grey, Red, Yellow, Green, GreyDark }
}
