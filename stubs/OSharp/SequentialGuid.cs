// Stand-in for the OSharp library (not served here): GUIDs that grow with time, for keys.
using System.Security.Cryptography;
using OSharp.Entity;

namespace OSharp.Data
{
    public static class SequentialGuid
    {
        /// <summary>
        /// A new GUID whose time part lies where <paramref name="databaseType"/> sorts first: the last six
        /// bytes for SQL Server, the first bytes of the text form for the others.
        /// </summary>
        public static Guid Create(DatabaseType databaseType)
        {
            byte[] random = RandomNumberGenerator.GetBytes(10);
            byte[] time = BitConverter.GetBytes(DateTime.UtcNow.Ticks / 10000);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(time);
            }
            byte[] bytes = new byte[16];
            if (databaseType == DatabaseType.SqlServer)
            {
                Buffer.BlockCopy(random, 0, bytes, 0, 10);
                Buffer.BlockCopy(time, 2, bytes, 10, 6);
                return new Guid(bytes);
            }
            Buffer.BlockCopy(time, 2, bytes, 0, 6);
            Buffer.BlockCopy(random, 0, bytes, 6, 10);
            return new Guid(bytes, bigEndian: true);
        }
    }
}
