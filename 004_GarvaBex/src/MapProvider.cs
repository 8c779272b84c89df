using GMap.NET.MapProviders;

namespace GarvaBex
{
    /// <summary>
    /// Provider of online map tiles
    /// </summary>
    public enum MapProvider { OpenStreetMap, Bing }
}
