/*
 * Expands a 128-bit key into 52 16-bit encryption subkeys and derives 52 decryption subkeys from
 * them. The encryption pass rotates the key bits and cuts them into 16-bit words. The decryption
 * pass reverses their order, replacing some by additive inverses modulo 65536 and others by
 * multiplicative inverses under Logic.Mul, found by search. Both constructors run the encryption
 * pass before the decryption pass, which reads its result.
 */
using System.Collections;
using System.Security.Cryptography;

namespace M4
{
    class KeyManager
    {
        public BitArray key { get; set; }
        public uint[] EncryptIterativeKeys { get; set; }
        public uint[] DecryptIterativeKeys { get; set; }

        public KeyManager( )
        {
            //Keys should to be 128-bit
            this.EncryptIterativeKeys = new uint[52];   //K1;K2;.....K52
            this.DecryptIterativeKeys = new uint[52];   //~K1;~K2;.....~K52
            this.key = new BitArray(128);
            key.SetAll(false);
            CalculateEncryptIterativeKey();
            CalculateDecryptIterativeKey();
        }

        /// <summary>
        /// The byte array must hold at least 16 bytes, since the bit rotation reads bit 127.
        /// </summary>
        public KeyManager( byte [] key )
        {
            //Keys should to be 128-bit
            this.EncryptIterativeKeys = new uint[52];   //K1;K2;.....K52
            this.DecryptIterativeKeys = new uint[52];   //~K1;~K2;.....~K52

            this.key = new BitArray ( key );
            CalculateEncryptIterativeKey ();
            CalculateDecryptIterativeKey ();
        }

        /// <summary>
        /// Each of the 7 passes first rotates the key by 25 bits and then reads eight 16-bit words,
        /// taking the first bit of each group as the most significant. That makes 56 words, of
        /// which only the first 52 are kept. The rotation changes key itself, so calling this again
        /// yields different subkeys.
        /// </summary>
        public void CalculateEncryptIterativeKey()
        {
            int KeyCounter = 0;
            for(int i=0;i<7;i++)
            {
                KeyLeftShift(25);
                for(int j=0;j<8;j++)
                {
                    uint k = 0;
                    for(int l=0;l<16;l++)
                    {
                        k <<= 1;
                        if (key[j * 16 + l])
                        {
                            k++;
                        }
                    }

                    if(KeyCounter < 52) EncryptIterativeKeys[KeyCounter] = k; 
                    KeyCounter++;
                }
            }
        }

        public void CalculateDecryptIterativeKey()
        {

            for (int i = 0; i < 8; i++)
            {
                // Positions 4 and 5 of each group of six come crossed from the reversed encryption
                // list; for i = 0, slot 4 takes Enc[46] and slot 5 takes Enc[47].
                this.DecryptIterativeKeys[i * 6 + 4] = this.EncryptIterativeKeys[51 - (i * 6 + 5)];
                this.DecryptIterativeKeys[i * 6 + 5] = this.EncryptIterativeKeys[51 - (i * 6 + 4)];
            }

            for (int j = 0; j < 9; j++)
            {
                this.DecryptIterativeKeys[j * 6 + 2] = 65536 - this.EncryptIterativeKeys[51 - (j * 6 + 2)];
                this.DecryptIterativeKeys[j * 6 + 1] = 65536 - this.EncryptIterativeKeys[51 - (j * 6 + 1)];

                uint third = this.EncryptIterativeKeys[51 - (j * 6 + 3)];
                uint fourth = this.EncryptIterativeKeys[51 - (j * 6 + 0)];
                // The multiplicative inverse is found by trying every 16-bit value, where 0 stands
                // for 65536 in Logic.Mul, which makes 9 groups times 65536 tries.
                for (int candidate = 0; candidate <= 65535; candidate++)
                {
                    if (Logic.Mul(third, (uint)candidate) == 1)
                    {
                        this.DecryptIterativeKeys[j * 6 + 0] = (uint)candidate;
                    }
                    if (Logic.Mul(fourth, (uint)candidate) == 1)
                    {
                        this.DecryptIterativeKeys[j * 6 + 3] = (uint)candidate;
                    }
                }
            }

            // Slots 1 and 2 were filled crossed for every group; swapping them back in the first
            // and last groups leaves those two uncrossed.
            uint temp = this.DecryptIterativeKeys[49];
            this.DecryptIterativeKeys[49] = this.DecryptIterativeKeys[50];
            this.DecryptIterativeKeys[50] = temp;

            temp = this.DecryptIterativeKeys[1];
            this.DecryptIterativeKeys[1] = this.DecryptIterativeKeys[2];
            this.DecryptIterativeKeys[2] = temp;
        }
        public static byte[] GenerateKey()
        {
            byte[] key = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return key;
        }
        private void KeyLeftShift ( int ShiftsNumber )
        {
            for (int i = 0; i < ShiftsNumber; i++)
            {
                // Moves each bit to the next higher index and wraps bit 127 to index 0, one
                // position per step.
                bool first = key.Get(127);
                for (int j = 127; j >= 1; j--)
                {
                    key.Set(j, key.Get(j - 1));
                }
                key.Set(0, first);
            }
        }

    }
}
