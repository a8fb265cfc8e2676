/*
 * Checks two byte-level rules without any window or link: that decryption restores what encryption
 * produced, and that the IEC read command has the expected frame and BCC.
 */
using Xunit;

namespace SolneZo.Tests
{
    public class RuleTests
    {
        [Fact]
        public void Decrypt_UndoesEncrypt_ForEveryKeyAndByte_InOneArray()
        {
            // Covers keys 1 to 255; key 0 is not tested.
            for (int key = 1; key < 256; key++)
            {
                byte[] plain = new byte[255];
                for (int i = 0; i < plain.Length; i++)
                {
                    // Values wrap past 255; for example, key 200 at i 100 gives 300, stored as 44.
                    plain[i] = (byte)(i + key);
                }
                byte[] frame = (byte[])plain.Clone();
                // The same array is passed as source and target, so this also checks in-place use.
                quarezoEncrypt.S().QUAREZO_Encrypt(ref frame, ref frame, (byte)key, 255);
                Assert.NotEqual(plain, frame);
                quarezoEncrypt.S().QUAREZO_Decrypt(ref frame, ref frame, (byte)key, 255);
                Assert.Equal(plain, frame);
            }
        }

        [Fact]
        public void StrCommand_BuildsTheIec62056ReadCommandWithItsBcc()
        {
            byte[] cmd = quarezo1107.S().StrCommand("01>0", "R", "");

            // 0x6C is the XOR of every byte from 'R' through ETX: 0x52, 0x31, 0x02, 0x30, 0x31,
            // 0x3E, 0x30, 0x28, 0x29, 0x03.
            Assert.Equal(new byte[] { 0x01, (byte)'R', (byte)'1', 0x02, (byte)'0', (byte)'1', (byte)'>', (byte)'0', (byte)'(', (byte)')', 0x03, 0x6C }, cmd);
        }
    }
}
