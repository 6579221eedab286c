/*
 * 16-bit arithmetic helpers. Sum adds modulo 65536, Xor is bitwise, and Mul multiplies modulo
 * 65537 with 0 standing for 65536 on input and output. For example, Mul(2, 32769) is 65538 mod
 * 65537 = 1, and Mul(0, 0) is 1. Operands below 65536 keep every product within uint.
 */
namespace M4
{
    class Logic
    {
        public static uint Sum(uint first, uint second)
        {
            return (first + second) % 65536 ;
        }
        public static uint Mul(uint first, uint second)
        {
            uint res;
            if (first == 0)
                res = (uint)((65536UL * (second == 0 ? 65536UL : second)) % 65537);
            else if (second == 0)
                res = (first * 65536) % 65537;
            else
                res = (first * second) % 65537;


            // A result of 65536 is returned as 0.
            if (res == 65536)
                return 0;
            return res;
        }
        public static uint Xor(uint first, uint second)
        {
            return first ^ second;
        }
    }
}
