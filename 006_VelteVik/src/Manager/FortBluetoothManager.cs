/*
 * Bluetooth variant of FortManager that only overrides the request timeout, resend timeout and
 * request delay, with 5000, 100 and 10.
 */
using ObvaTro;

namespace VelteVik.Manager
{
    public class FortBluetoothManager : FortManager
    {
        public override int RequestTimeOut { get; } = 5000;
        public override int RequestResendTimeOut { get; } = 100;
        public override int RequestDelay { get; } = 10;

        public FortBluetoothManager(FortDevice fortDevice) : base(fortDevice)
        {
        }
    }

}
