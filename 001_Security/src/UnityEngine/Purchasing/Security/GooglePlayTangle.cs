// WARNING: Do not modify! Generated file.

namespace UnityEngine.Purchasing.Security {
    /// <summary>
    /// Same shape as AppleTangle but with its own data, order and key, all set once at type
    /// initialization.
    /// </summary>
    public class GooglePlayTangle
    {
        private static byte[] data = System.Convert.FromBase64String("oaGCA0z1mCmul/naqJ9k89YgQJdgOQW2jagE4PoljuAiSsRKtJKGjGkE6L4eOGT4JG8XsDDtcONhyEpI38l7qH7l7NSYfrMCTX7D1DzxFDFp6uTr22nq4elp6urrMm2P+ZbjgB/2sni1tyxxkclsJm1Izpf6pfot22nqydvm7eLBbaNtHObq6uru6+jgXavpZYKlDD4TASwaOobxf7KMdMezVWICJzT+gCYLJ+BZYgppI7pCb8U0584dd9tgPmRcNOsPtF6McyenFrj6AGgkLHONNpibh3isteGQzmvXhqK4aOg+pn2IgtHAfUfA4wAVe2QLt0fABOmuSjy5vtRGJ1O7DHKDjSN0ISGkK50zrsFTbMN8Jp3tyPFbm0PWKiizgOno6uvq");
        private static int[] order = new int[] { 12, 11, 7, 4, 11, 10, 12, 13, 8, 9, 11, 12, 12, 13, 14 };
        private static int key = 235;

        /// <summary>
        /// Each call reruns the same work on these three static fields; the result is not kept.
        /// </summary>
        public static byte[] Data() {
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
