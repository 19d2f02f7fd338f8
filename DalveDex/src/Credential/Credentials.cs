/*
 * Holds a username and password and turns the pair into bytes and back. ToBytes writes both
 * strings with BinaryWriter and FromBytes reads them in the same order, so the two methods must
 * stay in step.
 */
using System.IO;
using System.Text;
using ZenleRo.Base;

namespace DalveDex.Credential
{
    /// <summary>
    /// Username and password of the logged-in user. ToBytes and FromBytes give the form the
    /// credentials store protects and writes to disk.
    /// </summary>
    public class Credentials
    {
        private readonly string _username;
        private readonly string _password;

        public Credentials(string username, string password)
        {
            _username = username.NotNull("username");
            _password = password.NotNull("password");
        }

        public string Username
        {
            get { return _username; }
        }

        public string Password
        {
            get { return _password; }
        }

        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream, Encoding.UTF8))
                {
                    // Each string goes out with its length in front, so "ab" then "c" and "a" then
                    // "bc" give different bytes and read back apart.
                    writer.Write(_username);
                    writer.Write(_password);
                }
                // Disposing the writer above flushes it into the stream first; ToArray still works
                // on the closed MemoryStream.
                return stream.ToArray();
            }
        }

        public static Credentials FromBytes(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                // Arguments are evaluated left to right, so the first string read becomes the
                // username, matching the write order.
                return new Credentials(reader.ReadString(), reader.ReadString());
            }
        }
    }
}
