using System.Collections;
using M4;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>The M4 key schedule and its 16-bit word arithmetic.</summary>
    public class M4Tests
    {
        [Fact]
        public void MulTreatsZeroAs65536AndReturns65536AsZero()
        {
            Assert.Equal(1u, Logic.Mul(0, 0));
            Assert.Equal(0u, Logic.Mul(1, 0));
            Assert.Equal(65535u, Logic.Mul(65535, 1));
            Assert.Equal(6u, Logic.Mul(2, 3));
        }

        [Fact]
        public void EachSubkeyOfAPassTakesItsOwnSixteenBitsOfTheRotatedKey()
        {
            var key = new byte[16];
            key[5] = 0x01;
            var manager = new KeyManager(key);
            // Bit 40 of the key is bit 65 after the first pass's 25-bit rotation: the second
            // (from the top) bit of K5, which reads bits 64..79.
            for (int i = 0; i < 8; i++)
                Assert.Equal(i == 4 ? 0x4000u : 0u, manager.EncryptIterativeKeys[i]);
            // The decryption subkeys undo the encryption ones.
            Assert.Equal(1u, Logic.Mul(manager.EncryptIterativeKeys[48], manager.DecryptIterativeKeys[0]));
        }
    }
}
