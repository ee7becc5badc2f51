/*
 * Checks that MsiHelper.EncryptString output differs from its input and decrypts back to it.
 * DecryptString has to refuse text that was never encrypted by returning false and leaving the ref
 * argument unchanged.
 */
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests.ConsoleCommon
{
    public class MsiHelperTests
    {
        [Fact]
        public void WhatIsEncryptedDecryptsAndPlainTextIsRefused()
        {
            string encrypted;
            Assert.True(MsiHelper.EncryptString("KEY-1234", out encrypted));
            Assert.NotEqual("KEY-1234", encrypted);
            string decrypted = "";
            Assert.True(MsiHelper.DecryptString(encrypted, ref decrypted));
            Assert.Equal("KEY-1234", decrypted);

            string plain = "";
            Assert.False(MsiHelper.DecryptString("KEY-1234", ref plain));
            Assert.Equal("", plain);
        }
    }
}
