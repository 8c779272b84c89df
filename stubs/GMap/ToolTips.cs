// Stand-in for GMap.NET (GMap.NET.WindowsForms.ToolTips namespace). The project only names this namespace in a using
// (mainForm.Actions.cs); a namespace reaches a referenced assembly only with a type in it, hence this one small type.
namespace GMap.NET.WindowsForms.ToolTips
{
    public class GMapToolTip
    {
    }
}
