namespace GarvaBex
{
    /// <summary>
    /// Что читать с терминала при чтении по TCP
    /// </summary>
    public class TCPReadOptions
    {
        public bool ReadGeozones;
        public bool ReadAlgorithmiX;
        public bool ReadCanMask;
    }
}
