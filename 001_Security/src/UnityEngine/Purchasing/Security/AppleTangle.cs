// WARNING: Do not modify! Generated file.

namespace UnityEngine.Purchasing.Security {
    /// <summary>
    /// Keeps one fixed byte payload in static fields and gives it out only through Data(), so every
    /// caller shares the same data, order and key.
    /// </summary>
    public class AppleTangle
    {
        /// <summary>
        /// The Base64 text becomes bytes once, when the static fields are initialized; a malformed
        /// string would throw there, wrapped in a TypeInitializationException on first use of the
        /// class, not inside Data().
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("Znp9YHtmayMEIgYUEUcWEQEfU2J+dzJbfHE8IzQiNhQRRxYZAQ9TYmJ+dzJRd2Bme3R7cXNme318MlNncH53MmFmc3x2c2B2MmZ3YH9hMnNrMnNhYWd/d2Eyc3Fxd2Jmc3xxdw2DyQxVQvkX/0xrlj/5JLBFXkf+FBFHDxwWBBYGOcJ7VYZkG+zmeZ+nKL/mHRwSgBmjMwQ8ZscuH8lwBBYUARBHQSMBIgMUEUcWGAEYU2JiJIteP2ql/56JzuFlieBkwGUiXdNAd357c3xxdzJ9fDJmenthMnF3YCEkSCJwIxkiGxQRRxYUARBHQSMBbVO6iuvD2HSONnkDwrGp9gk40Q2lCa+BUDYAONUdD6Rfjkxx2lmSBcskbdOVR8u1i6sgUOnKx2OMbLNAkBMSFBs4lFqU5XF2FxMik+AiOBRme3R7cXNmdzJwazJzfGsyYnNgZj0ik9EUGjkUExcXFRAQIpOkCJOhOJRalOUfExMXFxIicCMZIhsUEUcyUVMikBMwIh8UGziUWpTlHxMTEzxStOVVX20aTCINFBFHDzEWCiIEDZeRlwmLL1Ul4LuJUpw+xqOCAMoV/m8rkZlBMsEq1qOtiF0Yee057nYnMQdZB0sPoYbl5I6M3UKo00pCrOZhifzAdh3Za10myrAs62rtedoikBapIpARsbIREBMQEBMQIh8UGz4ycXdgZnt0e3FzZncyYn1+e3FrFxIRkBMdEiKQExgQkBMTEvaDuxtoIpATZCIcFBFHDx0TE+0WFhEQE9sLYOdPHMdtTYngNxGoR51fTx/jV2wNXnlChFOb1mZwGQKRU5UhmJMUIh0UEUcPARMT7RYXIhETE+0iD1vKZI0hBnezZYbbPxARExITsZATHxQbOJRalOUfExMXFxIRkBMTEk6SBjnCe1WGZBvs5nmfPFK05VVfbTQiNhQRRxYZAQ9TYmJ+dzJRd2BmmQubzOtZfucVuTAiEPoKLOpCG8EyfXQyZnp3MmZ6d3wyc2JifntxczJzfHYycXdgZnt0e3FzZnt9fDJiYn53MkB9fWYyUVMiDAUfIiQiJiBlZTxzYmJ+dzxxfX89c2Jifndxcy80dTKYIXjlH5DdzPmxPetBeEl2us5sMCfYN8fLHcR5xrA2MQPls76HjGgetlWZScYEJSHZ1h1f3AZ7w2BzcWZ7cXcyYWZzZnd/d3xmYTwidZ0apjLl2b4+Mn1ipC0TIp6lUd0djy/hOVs6CNrs3KerHMtMDsTZL7mxY4BVQUfTvT1Toerp8WLf9LFeIgMUEUcWGAEYU2JifncyW3xxPCN7dHtxc2Z7fXwyU2dmen1ge2ZrIwQiBhQRRxYRAR9TYmJ+dzJAfX1mNvD5w6VizR1X8zXY439q//WnBQWdYZNy1AlJGz2AoOpWWuJyKowH53x2MnF9fHZ7Znt9fGEyfXQyZ2F3JyAjJiIhJEgFHyEnIiAiKyAjJiJLtRcbbgVSRAMMZsGlmTEpVbHHfRpMIpATAxQRRw8yFpATGiKQExYiGjkUExcXFRATBAx6ZmZiYSg9PWWjIkr+SBYgnnqhnQ/Md2HtdUx3rtJxIWXlKBU+RPnIHTMcyKhhC12nQriYx8j27sIbFSWiZ2cz");
        /// <summary>
        /// Second input handed unchanged to the call in Data(); it belongs with this exact data
        /// string and must be changed only together with it.
        /// </summary>
        private static int[] order = new int[] { 5, 3, 4, 42, 40, 15, 30, 23, 40, 48, 38, 40, 17, 59, 58, 34, 39, 37, 42, 59, 31, 49, 51, 31, 50, 34, 44, 58, 28, 59, 34, 59, 58, 47, 58, 38, 39, 41, 45, 58, 58, 56, 54, 54, 46, 49, 51, 50, 48, 58, 56, 53, 55, 54, 59, 55, 56, 58, 59, 59, 60 };
        /// <summary>
        /// Third input to the same call, paired with this data and order.
        /// </summary>
        private static int key = 18;

        /// <summary>
        /// Nothing is cached here, so each call repeats the work on the same static inputs.
        /// </summary>
        public static byte[] Data() {
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
