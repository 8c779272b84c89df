/*
 * Parking modes; None is -1, so NotDetect takes value 0.
 */
namespace GarvaBex
{
    public enum ParkingMode
    {
        None = -1,
        NotDetect, 
        Ignition, 
        Accelerometer
    }
}
