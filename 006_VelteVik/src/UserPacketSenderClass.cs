/*
 * Turns each parameter read or write into a request and reply exchange with the terminal through a
 * FortManager. Each public method builds a UserPacket, with the write flag false for reads and
 * true for sets. It hands the packet to SyncRequest or AsyncRequest, then maps the reply to a
 * parameter value or a success flag. Both helpers subscribe a temporary handler to the manager's
 * UserPacketReceived event, send the packet, poll until a matching reply is captured or the time
 * runs out, and then unsubscribe. SyncRequest blocks the calling thread with Thread.Sleep, while
 * AsyncRequest awaits Task.Delay.
 */
using System.Threading.Tasks;

namespace VelteVik
{
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// recieves info from fortManager and returns answer ASAP
    /// 
    /// внимание!
    /// класс используется для обобщения синхронных и асинхронных функция в Fortmanager,
    /// вызывать его самостоятельно не нужно
    /// </summary>
    public class UserPacketSenderClass
    {
        /// <summary>
        /// The manager is used both to send packets and to deliver replies through its event, and
        /// its RequestTimeOut, RequestDelay and RequestResendTimeOut values set the polling timing.
        /// </summary>
        private FortManager fortManager;

        public UserPacketSenderClass(FortManager fortManager)
        {
            this.fortManager = fortManager;
        }

        public VarIdClass RequestParamValue(VarId id)
        {
            FortPacket.UserPacket userPacketToSend = FortPacket.UserPacket.GetRequestPacket(new VarIdClass(id), false);
            // A null reply, from a timeout, a disconnected terminal or failed sends, comes back to
            // the caller as null.
            return SyncRequest(userPacketToSend)?.Parameter;
        }

        public async Task<VarIdClass> RequestParamValueAsync(VarId id)
        {
            FortPacket.UserPacket userPacketToSend = FortPacket.UserPacket.GetRequestPacket(new VarIdClass(id), false);
            FortPacket.UserPacket userPacketToReceive = await AsyncRequest(userPacketToSend);
            return userPacketToReceive?.Parameter;
        }

        public VarIdClass RequestParamValueWithParams(VarId id, List<byte> paramBytes)
        {
            FortPacket.UserPacket userPacketToSend = FortPacket.UserPacket.GetRequestPacket
                (new VarIdClass(id), false, paramBytes);
            userPacketToSend.GetBytes();
            FortPacket.UserPacket userPacketToReceive = SyncRequest(userPacketToSend);
            return userPacketToReceive?.Parameter;
        }

        public bool SetParamValue(VarIdClass varIdVal)
        {
            FortPacket.UserPacket userPacketToSend = FortPacket.UserPacket.GetRequestPacket
                (varIdVal, true);

            FortPacket.UserPacket userPacketToReceive = SyncRequest(userPacketToSend);
            if (userPacketToReceive == null) return false;
            // Gives false both when no reply arrives and when the reply is flagged as an error.
            return !userPacketToReceive.isError;
        }

        public async Task<bool> SetParamValueAsync(VarIdClass varIdVal)
        {
            FortPacket.UserPacket userPacketToSend = FortPacket.UserPacket.GetRequestPacket
                (varIdVal, true);

            FortPacket.UserPacket userPacketToReceive = await AsyncRequest(userPacketToSend);
            if (userPacketToReceive == null) return false;
            return !userPacketToReceive.isError;
        }

        /// <summary>
        /// send request to terminal to change some parameter, 
        /// after request in fortManager class calls the event 
        /// that puts an answer to answerVarId
        /// </summary>
        /// <param name="varIdVal">parameter that should be changed</param>
        /// <param name="answerVarId">the answer that recived from terminal</param>
        /// <returns>false if timeout has expired or the answer is an error, otherwise true</returns>
        public bool SetParamValueWithAnswer(VarIdClass varIdVal, out VarIdClass answerVarId)
        {
            FortPacket.UserPacket userPacketToSend = FortPacket.UserPacket.GetRequestPacket
                (varIdVal, true);

            FortPacket.UserPacket userPacketToReceive = SyncRequest(userPacketToSend);

            // Assigned before the null check so the out parameter has a value on every return
            // path, as C# requires.
            answerVarId = null;

            if (userPacketToReceive == null) return false;

            answerVarId = userPacketToReceive.Parameter;
            return !userPacketToReceive.isError;
        }

        private FortPacket.UserPacket SyncRequest(FortPacket.UserPacket packet)
        {
            FortPacket.UserPacket result = null;

            UserPacketReceivedEventHandler handler = new UserPacketReceivedEventHandler(fortPacket =>
            {
                // A reply counts as the answer when its write flag and parameter IdNum equal the
                // request's, so any reply for the same parameter and direction is taken.
                if (fortPacket.IsWrite == packet.IsWrite &&
                    fortPacket.Parameter.IdNum == packet.Parameter.IdNum)
                {
                    lock (this) //multithread
                    {
                        result = fortPacket;
                    }
                }
            });

            fortManager.UserPacketReceived += handler;

            // Allows up to three attempts, and a failed send still uses one after waiting
            // RequestResendTimeOut. A null or disconnected terminal ends the loop, so the method
            // returns null without sending.
            int tryCount = 3;
            while (result == null && tryCount-- > 0 && fortManager.fortTerminal != null && fortManager.fortTerminal.isConnect)
            {
                if (!fortManager.SendUserPacket(packet))
                {
                    Thread.Sleep(fortManager.RequestResendTimeOut);
                    continue;
                }

                // With RequestTimeOut 3000 and RequestDelay 10, as in the TCP and USB managers,
                // counter is 300. That is about 3 seconds of 10 ms sleeps per attempt, ending
                // early once the handler sets result, or about 9 seconds over three attempts.
                int counter = fortManager.RequestTimeOut / fortManager.RequestDelay;

                while (result == null && counter-- > 0)
                {
                    Thread.Sleep(fortManager.RequestDelay);
                }

                // For RESET, the first send that succeeds gets only one wait period and is not
                // resent after a timeout. Earlier failed sends still retry through the continue
                // above.
                if (packet.Parameter.Id == VarId.RESET)
                    break;
            }

            // Unsubscribing here stops the handler from catching later packets after this request
            // returns.
            fortManager.UserPacketReceived -= handler;

            return result;
        }

        private async Task<FortPacket.UserPacket> AsyncRequest(FortPacket.UserPacket packet)
        {
            FortPacket.UserPacket result = null;

            UserPacketReceivedEventHandler userPacketReceived = new UserPacketReceivedEventHandler(fortPacket =>
            {
                if (fortPacket.IsWrite == packet.IsWrite &&
                    fortPacket.Parameter.IdNum == packet.Parameter.IdNum)
                {
                    lock (this) //multithread
                    {
                        result = fortPacket;
                    }
                }
            });

            fortManager.UserPacketReceived += userPacketReceived;

            int tryCount = 3;
            // Follows the same attempt, disconnect and RESET rules as SyncRequest, but frees the
            // thread while it waits.
            while (result == null && tryCount-- > 0 && fortManager.fortTerminal != null && fortManager.fortTerminal.isConnect)
            {
                if (!await fortManager.SendUserPacketAsync(packet))
                {
                    await Task.Delay(fortManager.RequestResendTimeOut);
                    continue;
                }

                int counter = fortManager.RequestTimeOut / fortManager.RequestDelay;

                while (result == null && counter-- > 0)
                {
                    await Task.Delay(fortManager.RequestDelay);
                }

                if (packet.Parameter.Id == VarId.RESET)
                    break;
            }

            fortManager.UserPacketReceived -= userPacketReceived;

            return result;
        }
    }
}
