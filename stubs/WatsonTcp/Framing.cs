// The frames of the WatsonTcp stand-in, in both directions: the ASCII decimal payload length, ':',
// then the payload bytes. The game-server stand-in compiles this file too, so both speak the same.
using System.IO;
using System.Text;

namespace WatsonTcp
{
    internal static class Framing
    {
        internal static byte[] Frame(byte[] data)
        {
            byte[] header = Encoding.ASCII.GetBytes(data.Length + ":");
            byte[] frame = new byte[header.Length + data.Length];
            header.CopyTo(frame, 0);
            data.CopyTo(frame, header.Length);
            return frame;
        }

        // Reads one frame; null when the stream ends before a new frame starts.
        internal static byte[] ReadFrame(Stream stream)
        {
            int length = 0;
            int digits = 0;
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0 && digits == 0)
                {
                    return null;
                }
                if (b == ':' && digits > 0)
                {
                    break;
                }
                if (b < '0' || b > '9' || digits == 9)
                {
                    throw new InvalidDataException("Bad frame header");
                }
                length = length * 10 + (b - '0');
                digits++;
            }
            byte[] data = new byte[length];
            stream.ReadExactly(data, 0, length);
            return data;
        }
    }
}
