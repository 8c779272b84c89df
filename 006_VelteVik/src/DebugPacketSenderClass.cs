/*
 * Sends AT-command requests to the terminal through FortManager. For the enum overload, it waits
 * for the text reply, which arrives as a debug packet. SyncRequest attaches temporary handlers for
 * user and debug packets, sends up to three times, and polls shared locals until a reply arrives.
 * It removes both handlers before returning.
 */
using VelteVik.FortPacket;
using System.Threading;

namespace VelteVik
{
    public class DebugPacketSenderClass
    {
        private FortManager fortManager;

        public DebugPacketSenderClass(FortManager fortManager)
        {
            this.fortManager = fortManager;
        }

        /// <summary>
        /// Maps each supported command to its command string and to a tag stored in Version. The
        /// reply is the debug packet whose Comment equals that tag. Unknown commands return null
        /// without sending anything.
        /// </summary>
        public string RequestAtCmdValue(DebugCommands cmd)
        {
            VarIdClass varIdClass = new VarIdClass(VarId.AT_CMD);

            switch (cmd)
            {
                case DebugCommands.BUILDTIME: varIdClass.SetStringData("cbuild"); varIdClass.Version = "BUILDTIME"; break;
                case DebugCommands.LDR: varIdClass.SetStringData("cldr"); varIdClass.Version = "LDR"; break;
                case DebugCommands.IGN_OFF: varIdClass.SetStringData("cignoff"); varIdClass.Version = "@IGN OFF"; break;
                case DebugCommands.ERA_KEY: varIdClass.SetStringData("cdetect"); varIdClass.Version = "ERA_KEY"; break;
                default: return null;
            }

            UserPacket packet = UserPacket.GetRequestPacket(varIdClass, true);
            return SyncRequest(packet);
        }
        /// <summary>
        /// Fire and forget: the command is sent with the tag "last", and no reply is read.
        /// </summary>
        public void RequestAtCmdValue(string cmd)
        {
            VarIdClass varIdClass = new VarIdClass(VarId.AT_CMD);
            varIdClass.SetStringData(cmd);
            varIdClass.Version = "last";

            UserPacket packet = UserPacket.GetRequestPacket(varIdClass, true);
            SyncRequestAtCmd(packet);
        }

        /// <summary>
        /// Returns the text of the matching debug message, or null on timeout or disconnect. With
        /// RequestTimeOut 1000 and RequestDelay 50, each attempt gets 20 polls of 50 ms. A failed
        /// send sleeps RequestResendTimeOut and still uses up one of the three attempts.
        /// </summary>
        private string SyncRequest(UserPacket packet, bool waitAnswer = true)
        {
            string result = null;
            UserPacket resultPacket = null;

            UserPacketReceivedEventHandler cb = new UserPacketReceivedEventHandler((UserPacket fortPacket) =>
            {
                // A user packet with the same direction and parameter id counts as the device's
                // acknowledgement and stops further sends.
                if (fortPacket.IsWrite == packet.IsWrite && fortPacket.Parameter.IdNum == packet.Parameter.IdNum)
                {
                    lock (this)
                    {
                        resultPacket = fortPacket;
                    }
                }
            });

            DebugPacketReceivedEventHandler debugPacketReceived = new DebugPacketReceivedEventHandler((DebugPacket fortPacket) =>
            {
                if (fortPacket.TaskId == DebugTaskId.MASTER)
                {
                    // When waitAnswer is false, any message from the MASTER task is accepted.
                    if (fortPacket.Comment == packet.Parameter.Version || !waitAnswer)
                    {
                        lock (this)
                        {
                            result = fortPacket.Message;
                        }
                    }
                }
            });

            fortManager.UserPacketReceived += cb;
            fortManager.DebugPacketReceived += debugPacketReceived;

            int resendCount = 3;

            while (resultPacket == null && result == null && resendCount-- > 0 && fortManager.fortTerminal.isConnect)
            {
                if (!fortManager.SendUserPacket(packet))
                {
                    Thread.Sleep(fortManager.RequestResendTimeOut);
                    continue;
                }

                int wait = fortManager.RequestTimeOut / fortManager.RequestDelay;

                while (result == null && resultPacket == null && wait-- > 0)
                {
                    Thread.Sleep(fortManager.RequestDelay);
                }
            }

            // An acknowledgement alone gives no result, so the reply text gets up to twice the
            // request timeout more, which is 40 polls with the numbers above.
            int wait2 = 2 * fortManager.RequestTimeOut / fortManager.RequestDelay;

            while (result == null && wait2-- > 0)
            {
                Thread.Sleep(fortManager.RequestDelay);
            }

            // Both handlers must be removed, or the lambdas would keep writing these locals on
            // later packets.
            fortManager.UserPacketReceived -= cb;
            fortManager.DebugPacketReceived -= debugPacketReceived;

            return result;
        }

        /// <summary>
        /// Makes up to three sends and stops at the first one SendUserPacket accepts, or when the
        /// terminal disconnects.
        /// </summary>
        private void SyncRequestAtCmd(UserPacket packet)
        {
            int resendCount = 3;

            while (resendCount-- > 0 && fortManager.fortTerminal.isConnect)
            {
                if (!fortManager.SendUserPacket(packet))
                {
                    Thread.Sleep(fortManager.RequestResendTimeOut);
                    continue;
                }
                break;
            }
        }
    }

}
