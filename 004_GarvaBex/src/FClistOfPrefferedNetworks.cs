namespace GarvaBex
{
    /// <summary>
    /// Список предпочитаемых сетей (type="lpn"): строковая переменная, коды сетей через разделитель
    /// </summary>
    public class FClistOfPrefferedNetworks : FCtextEdit
    {
        public FClistOfPrefferedNetworks()
        {
            this.Type = TypeEnums.ItemType.LPN;
        }
    }
}
