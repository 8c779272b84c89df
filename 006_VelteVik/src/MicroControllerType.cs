/*
 * Microcontroller types, numbered explicitly from 0 to 3.
 */
namespace VelteVik
{
    public enum MicroControllerType
    {
        STM32F107VC = 0,
        STM32F407VG = 1,
        STM32F413VG = 2,
        AT32F435VGT7 = 3
    }
}
