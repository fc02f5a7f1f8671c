/*
 * Moves whole objects over a TCP stream by framing each one as a four-byte length followed by its
 * BinaryFormatter bytes. A background thread reads frames in a loop and posts each one to the
 * received callback, while Send may be called from any thread and writes under a lock. Close runs
 * at most once whoever calls it first, whether a local close, a failed send or the end of the
 * reader loop, and it posts the closed callback with the error or null. Owners must subscribe
 * before Start, because receiving begins at once.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace BRARETEC.Communication.Tcp
{
    /// <summary>
    /// The protocol of ClientHandler and TcpClient: one frame per object, its length as four bytes
    /// and then the object serialized with BinaryFormatter. Received frames and the close are
    /// handed on through the SynchronizationContext when there is one.
    /// </summary>
    internal sealed class FrameConnection
    {
        private readonly System.Net.Sockets.TcpClient _client;
        private readonly Stream _stream;
        private readonly SynchronizationContext _sync;
        private readonly Action<byte[], object> _received;
        private readonly Action<Exception> _closed;
        /// <summary>
        /// Guards the two writes of a frame so that concurrent senders cannot interleave one
        /// frame's length with another frame's bytes.
        /// </summary>
        private readonly object _sendLock = new object();
        /// <summary>
        /// Set to 1 by the first Close; 0 while the connection is open.
        /// </summary>
        private int _isClosed;

        public FrameConnection(System.Net.Sockets.TcpClient client, SynchronizationContext sync, Action<byte[], object> received, Action<Exception> closed)
        {
            _client = client;
            _stream = client.GetStream();
            _sync = sync;
            _received = received;
            _closed = closed;
        }

        /// <summary>
        /// Starts receiving; the owner subscribes to its events before.
        /// </summary>
        public void Start()
        {
            // A background thread does not keep the process alive on exit; it ends when the reader
            // loop ends.
            new Thread(Receive) { IsBackground = true }.Start();
        }

        /// <summary>
        /// With a context the action is queued to that context's thread; without one it runs at
        /// once on the calling thread, which for received frames is the reader thread.
        /// </summary>
        public static void Post(SynchronizationContext sync, Action action)
        {
            if (sync != null)
                sync.Post(_ => action(), null);
            else
                action();
        }

        public void Send(object o)
        {
            byte[] bytes;
            using (var buffer = new MemoryStream())
            {
                // Serializing happens outside the lock, so a large object does not hold up other
                // senders while it is encoded.
                new BinaryFormatter().Serialize(buffer, o);
                bytes = buffer.ToArray();
            }

            try
            {
                lock (_sendLock)
                {
                    // BitConverter writes the length in the machine's byte order; the reader's
                    // ReadInt32 reads little-endian, so a 300-byte payload is sent and read back
                    // as 2C 01 00 00 on a little-endian machine.
                    _stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                    _stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // A failed write ends the connection the same way as a local close, so the owner
                // learns of it through the closed callback and not through an exception.
                Close(null);
            }
        }

        public void Close(Exception error)
        {
            // Only the caller that changes the flag from 0 to 1 goes on; later calls, such as the
            // reader loop ending after a local close, return here, so the closed callback fires
            // exactly once.
            if (Interlocked.Exchange(ref _isClosed, 1) != 0)
                return;
            // Closing the client also ends the blocked read on the reader thread, which then
            // leaves its loop through the IOException or ObjectDisposedException branch.
            _client.Close();
            Post(_sync, () => _closed(error));
        }

        private void Receive()
        {
            Exception error = null;
            try
            {
                // The reader is kept across frames so that it reads the stream exactly at frame
                // boundaries.
                var reader = new BinaryReader(_stream);
                while (true)
                {
                    // The length prefix decides how many bytes make up the next object; ReadInt32
                    // at end of stream throws EndOfStreamException, an IOException, which ends the
                    // loop as a normal close.
                    var bytes = reader.ReadBytes(reader.ReadInt32());
                    // Each frame is deserialized on its own buffer, so one frame's bytes never run
                    // into the next.
                    var o = new BinaryFormatter().Deserialize(new MemoryStream(bytes));
                    // The lambda captures this iteration's bytes and object, so a queued callback
                    // still sees its own frame after the loop has moved on.
                    Post(_sync, () => _received(bytes, o));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // The peer or this side closed the connection.
            }
            catch (Exception ex)
            {
                // Any other failure, such as bytes that do not deserialize, is kept and passed to
                // the closed callback as the reason.
                error = ex;
            }
            // Reached after every way out of the loop; if Close already ran it returns at once.
            Close(error);
        }
    }
}
