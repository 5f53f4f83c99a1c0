/*
 * Carries text, bytes or both for a pipe event. The text-only constructor leaves Data null and Len
 * zero, and the bytes-only one leaves String null.
 */
namespace Utilities.Network.NamedPipes
{
    public class PipeEventArgs
    {
        public byte[] Data { get; protected set; }
        public int Len { get; protected set; }
        public string String { get; protected set; }

        public PipeEventArgs(string str)
        {
            String = str;
        }

        public PipeEventArgs(byte[] data, int len)
        {
            Data = data;
            Len = len;
        }

        public PipeEventArgs(string str, byte[] data, int len)
        {
            String = str;
            Data = data;
            Len = len;
        }
    }
}
