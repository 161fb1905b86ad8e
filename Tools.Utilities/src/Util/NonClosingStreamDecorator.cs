/*
 * Wraps a stream and forwards every read, write, seek, length and flush call to it. Disposing the
 * wrapper flushes the wrapped stream but does not close it, so code that disposes the stream it
 * was handed leaves the caller's stream usable.
 */
using System.IO;

namespace Tools.Utilities.Util
{
    /// <summary>
    /// Forwards to the stream it wraps and leaves that stream open when it is closed or disposed.
    /// </summary>
    public class NonClosingStreamDecorator : Stream
    {
        private readonly Stream inner;

        public NonClosingStreamDecorator(Stream inner)
        {
            this.inner = inner;
        }

        public override bool CanRead => inner.CanRead;
        public override bool CanSeek => inner.CanSeek;
        public override bool CanWrite => inner.CanWrite;
        public override long Length => inner.Length;
        public override long Position { get => inner.Position; set => inner.Position = value; }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
        public override void SetLength(long value) => inner.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            // The wrapped stream is flushed only on an explicit Dispose or Close (disposing true).
            // base.Dispose never touches inner, which therefore stays open.
            if (disposing) inner.Flush();
            base.Dispose(disposing);
        }
    }
}
