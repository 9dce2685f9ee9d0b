using System.Security.Cryptography;

namespace CYRORIO.Utils.IO
{
    /// <summary>Read-through stream that hashes what is read from the inner stream.</summary>
    public sealed class HashStream : Stream
    {
        private readonly Stream _inner;
        private readonly HashAlgorithm _hash;
        private long _read;

        public HashStream(Stream inner, HashAlgorithm hash)
        {
            _inner = inner;
            _hash = hash;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => _inner.Length;

        /// <summary>Bytes read so far; only the start (0) can be set, before reading.</summary>
        public override long Position
        {
            get => _read;
            set
            {
                if (value != _read) throw new NotSupportedException();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var n = _inner.Read(buffer, offset, count);
            _hash.TransformBlock(buffer, offset, n, null, 0);
            _read += n;
            return n;
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            var n = await _inner.ReadAsync(buffer, cancellationToken);
            var bytes = buffer[..n].ToArray();
            _hash.TransformBlock(bytes, 0, n, null, 0);
            _read += n;
            return n;
        }

        /// <summary>The hash of everything read; call once, after the last read.</summary>
        public byte[] Hash()
        {
            _hash.TransformFinalBlock([], 0, 0);
            return _hash.Hash;
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
