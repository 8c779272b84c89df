namespace GarvaBex
{
    /// <summary>
    /// Unknown is -1, so it never matches Success or any error code.
    /// </summary>
    public enum CANImageErrors
    {
        Unknown = -1,
        Success = 0,
        ReadError = 1,
        WriteError = 2,
        DeviceNotReady = 3,
        UnsupportedFormat = 4,
        VersionMismatch = 5,
        WrongSize = 6,
        InvalidDataPartSize = 7,
        ImageError = 8//ошибка не связана с заливкой образа в устройство. У устройства была сброшена в соответствии с требованием прошивки
    }
}
