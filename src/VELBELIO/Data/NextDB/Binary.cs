namespace VELBELIO.Data.NextDB
{
    /// <summary>
    /// Binary data of a column.
    /// </summary>
    public class Binary
    {
        private readonly byte[] _bytes;

        public Binary(byte[] value)
        {
            _bytes = value ?? new byte[0];
        }

        public byte[] ToArray()
        {
            return (byte[])_bytes.Clone();
        }
    }
}
