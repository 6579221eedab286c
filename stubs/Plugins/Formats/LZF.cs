// Stand-in for the LZF decompression snippet (Lzf.LZF) the player uses on .borlzf and out.datalzf
// data. Own code written from the LZF format: a stream of chunks, each starting with a control
// byte. ctrl < 32: a literal run, copy the next ctrl + 1 bytes. Otherwise a back-reference:
// length = ctrl >> 5 (7 means: add the next byte), distance = ((ctrl & 31) << 8) + next byte + 1,
// and length + 2 bytes are copied from that far back in the output (overlap allowed).
// The stream has no header, so the output grows as needed.
using System;
using System.IO;

namespace Lzf
{
    public static class LZF
    {
        public static byte[] Decompress(byte[] input)
        {
            byte[] output = new byte[Math.Max(64, input.Length * 2)];
            int ip = 0, op = 0;
            while (ip < input.Length)
            {
                int ctrl = input[ip++];
                if (ctrl < 32)
                {
                    int run = ctrl + 1;
                    if (ip + run > input.Length) throw new InvalidDataException("LZF: literal run past the end of the input");
                    Ensure(ref output, op + run);
                    Buffer.BlockCopy(input, ip, output, op, run);
                    ip += run;
                    op += run;
                    continue;
                }
                int len = ctrl >> 5;
                if (len == 7)
                {
                    if (ip >= input.Length) throw new InvalidDataException("LZF: truncated length");
                    len += input[ip++];
                }
                if (ip >= input.Length) throw new InvalidDataException("LZF: truncated back-reference");
                int from = op - (((ctrl & 31) << 8) + input[ip++] + 1);
                if (from < 0) throw new InvalidDataException("LZF: back-reference before the start of the output");
                len += 2;
                Ensure(ref output, op + len);
                for (int i = 0; i < len; i++)
                    output[op++] = output[from++];
            }
            Array.Resize(ref output, op);
            return output;
        }

        static void Ensure(ref byte[] buffer, int size)
        {
            if (size > buffer.Length)
                Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
        }
    }
}
