/*
 * Encrypts bytes in place or into another array: each byte is XORed with the key, then its index
 * is added modulo 256. Decryption subtracts the index and then XORs, which undoes it.
 */
namespace SolneZo
{
    //链路加密: 密钥为0时不加密,否则帧加密后末尾附密钥字节. src与dst可为同一数组
    class quarezoEncrypt
    {
        private static quarezoEncrypt _this = null;
        public static quarezoEncrypt S()
        {
            if (_this == null)
            {
                _this = new quarezoEncrypt();
            }
            return _this;
        }

        public void QUAREZO_Encrypt(ref byte[] src, ref byte[] dst, byte key, byte len)
        {
            for (int i = 0; i < len; i++)
            {
                // Example: key 0x5A and byte 0x01 at index 2 give 0x5B + 2 = 0x5D. src and dst may
                // be one array because each byte is read before it is written.
                dst[i] = (byte)((src[i] ^ key) + i);
            }
        }

        public void QUAREZO_Decrypt(ref byte[] src, ref byte[] dst, byte key, byte len)
        {
            for (int i = 0; i < len; i++)
            {
                dst[i] = (byte)((src[i] - i) ^ key);
            }
        }
    }
}
