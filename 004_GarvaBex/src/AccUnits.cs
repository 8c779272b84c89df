/*
 * Defines AccUnits, which chooses between meters and G as acceleration units.
 */
using System.Windows.Forms;
using ZedGraph;

namespace GarvaBex
{
    public enum AccUnits { Meters, G }
}
