/*
 * Builds a debug-state request from the given interface, task and level, sends it through
 * FortManager, and blocks until a debug-state packet comes back.
 */
using VelteVik.FortPacket;
using System.Threading;

namespace VelteVik
{
    public class DebugStatePacketSenderClass
    {
        private FortManager fortManager;
        public DebugStatePacketSenderClass(FortManager fortManager)
        {
            this.fortManager = fortManager;
        }

        public DebugStatePacket DebugStateRequest(DebugStateRequestTypes requestType, DebugIF debugIF, DebugTaskId taskId, byte debugLevel)
        {
            DebugStatePacket packet = DebugStatePacket.GetRequestPacket(requestType, debugIF, taskId, debugLevel);
            return SyncRequestDebugState(packet);
        }

        /// <summary>
        /// Takes the first DebugStatePacket received while subscribed as the answer, without
        /// matching it to the request. It makes up to three sends, and each successful send waits
        /// RequestTimeOut, split into polls of RequestDelay. Returns null on timeout or when the
        /// terminal is not connected.
        /// </summary>
        private DebugStatePacket SyncRequestDebugState(DebugStatePacket packet)
        {
            DebugStatePacket result = null;

            DebugStatePacketReceivedEventHandler dbgStateReceivedEvent = new DebugStatePacketReceivedEventHandler((DebugStatePacket fortPacket) =>
            {
                lock (this)
                {
                    result = fortPacket;
                }
            });

            fortManager.DebugStatePacketReceived += dbgStateReceivedEvent;

            int resendCount = 3;

            while (result == null && resendCount-- > 0 && fortManager.fortTerminal.isConnect)
            {
                if (!fortManager.SendUserPacket(packet))
                {
                    Thread.Sleep(fortManager.RequestResendTimeOut);
                    continue;
                }

                int wait = fortManager.RequestTimeOut / fortManager.RequestDelay;

                while (result == null && wait-- > 0)
                {
                    Thread.Sleep(fortManager.RequestDelay);
                }
            }

            fortManager.DebugStatePacketReceived -= dbgStateReceivedEvent;

            return result;
        }
    }
}
