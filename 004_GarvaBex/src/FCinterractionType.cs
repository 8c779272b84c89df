namespace GarvaBex
{
    public enum FCinterractionType
    {
        /// <summary>
        /// DoingNothing is 0, so an unset value reads as DoingNothing.
        /// </summary>
        DoingNothing,
        ReadFromDevice,
        WriteToDevice,
        ReadFromFile,
        WriteToFile,
        CreateConfiguration //when Configurator creates configuration independently with no existing configuration
    }
}
