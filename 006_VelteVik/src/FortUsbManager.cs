namespace VelteVik
{
    using ObvaTro;

    /// <summary>
    /// This class do a low level bytes operations with a Fort-terminal
    /// using USB
    /// </summary>
    public class FortUsbManager: FortManager
    {
        /// <summary>
        /// Same timing as over TCP: a try waits up to 3000 ms in 10 ms steps, and a failed send
        /// pauses 100 ms before retrying.
        /// </summary>
        public override int RequestTimeOut { get; } = 3000;
        public override int RequestResendTimeOut { get; } = 100;
        public override int RequestDelay { get; } = 10;

        /// <summary>
        /// Инициализирует новый экземпляр класса FortUsbManager
        /// </summary>
        /// <param name="fortDevice">
        /// содержит информацию о подключенном терминале 
        /// и других устройст интрефейса мониторинга
        /// </param>
        public FortUsbManager(FortDevice fortDevice) : base(fortDevice) { }
    }
}
