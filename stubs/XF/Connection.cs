// Stand-in for XF, an outside asynchronous connection library (IConnection and its callbacks) that no registry serves.
// Written over System.Net.Sockets from the calls of TcpFortDevice and FortWatcher (which wraps an accepted socket in a
// SocketConnection): reads and writes go to a real socket, callbacks run on the pool.
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace XF
{
    public delegate void OperationCompleteDelegate(int bytes, object state);
    public delegate void OperationFailureDelegate(int error, object state);
    public delegate void ConnectionCloseDelegate(IConnection connection);

    public enum SocketErrors
    {
        SocketError = -1,
        Success = 0,
        OperationAborted = 995,
        ConnectionAborted = 10053,
        ConnectionReset = 10054,
        NotConnected = 10057,
        Shutdown = 10058,
        TimedOut = 10060,
        ConnectionRefused = 10061,
    }

    public interface IConnection
    {
        event ConnectionCloseDelegate OnClose;
        void ReadAsync(byte[] buffer, OperationCompleteDelegate onComplete, OperationFailureDelegate onFailure, object state);
        void WriteAsync(byte[] data);
        void WriteAsync(byte[] data, OperationCompleteDelegate onComplete, OperationFailureDelegate onFailure, object state);
        void CloseAsync();
    }

    public class SocketConnection : IConnection
    {
        private readonly Socket socket;
        private Task writes = Task.FromResult(0);
        private int closed;

        public SocketConnection(Socket socket) { this.socket = socket; }

        public event ConnectionCloseDelegate OnClose;

        public void ReadAsync(byte[] buffer, OperationCompleteDelegate onComplete, OperationFailureDelegate onFailure, object state)
        {
            CheckOpen();
            var read = Task.Factory.FromAsync((cb, st) => socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, cb, st), socket.EndReceive, null);
            Finish(read, onComplete, onFailure, state);
        }

        public void WriteAsync(byte[] data) { WriteAsync(data, null, null, null); }

        public void WriteAsync(byte[] data, OperationCompleteDelegate onComplete, OperationFailureDelegate onFailure, object state)
        {
            CheckOpen();
            Task<int> write;
            lock (socket)
            {
                write = writes.ContinueWith(_ => socket.Send(data), TaskScheduler.Default);
                writes = write;
            }
            Finish(write, onComplete, onFailure, state);
        }

        public void CloseAsync()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
                return;
            Task.Run(() =>
            {
                try { socket.Shutdown(SocketShutdown.Both); } catch (SocketException) { } catch (ObjectDisposedException) { }
                socket.Close();
                OnClose?.Invoke(this);
            });
        }

        private void CheckOpen()
        {
            if (closed != 0)
                throw new ObjectDisposedException(nameof(SocketConnection));
        }

        private static void Finish(Task<int> io, OperationCompleteDelegate onComplete, OperationFailureDelegate onFailure, object state)
        {
            io.ContinueWith(t =>
            {
                if (!t.IsFaulted)
                    onComplete?.Invoke(t.Result, state);
                else
                    onFailure?.Invoke((int)((t.Exception.InnerException as SocketException)?.SocketErrorCode ?? SocketError.OperationAborted), state);
            }, TaskScheduler.Default);
        }
    }
}
