namespace GarvaBex
{
    /// <summary>
    /// Список предпочитаемых сетей (type="lpn"): текстовое поле, как FCtextEdit
    /// </summary>
    public class FClistOfPrefferedNetworks : FCtextEdit
    {
        public FClistOfPrefferedNetworks()
        {
            this.Type = TypeEnums.ItemType.LPN;
        }
    }
}
