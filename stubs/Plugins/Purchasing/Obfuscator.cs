// Stand-in for Unity IAP's receipt-validation Obfuscator (UnityEngine.Purchasing.Security), which
// the generated AppleTangle/GooglePlayTangle classes call from their Data() methods.
// IT DECODES NOTHING: DeObfuscate ignores its arguments and returns an empty array, so no plain
// data ever comes out of the tangle classes. Nothing in the project calls their Data().
namespace UnityEngine.Purchasing.Security
{
    public static class Obfuscator
    {
        public static byte[] DeObfuscate(byte[] data, int[] order, int key)
        {
            return new byte[0];
        }
    }
}
