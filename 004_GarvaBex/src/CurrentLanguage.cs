/*
 * Language choices, numbered from 1, so the default value 0 matches neither.
 */
namespace GarvaBex
{
    public enum CurrentLanguage
    {
        Ru = 1,
        En = 2
    }
}
