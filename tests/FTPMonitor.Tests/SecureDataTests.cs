/*
 * Round-trips a password with a non-ASCII letter through SecureData.Encrypt and Decrypt, and
 * checks that Decrypt throws on text that Encrypt did not produce.
 */
using System;
using Talsatia.Common;
using Xunit;

namespace FTPMonitor.Tests
{
	public class SecureDataTests
	{
		[Fact]
		public void DecryptReturnsWhatEncryptHid()
		{
			string hidden = SecureData.Encrypt("pässword 1");
			Assert.DoesNotContain("pässword", hidden);
			Assert.Equal("pässword 1", SecureData.Decrypt(hidden));
		}

		[Theory]
		[InlineData("ftppass")]
		[InlineData("abcd")]
		public void DecryptRefusesTextEncryptDidNotMake(string text)
		{
			Assert.ThrowsAny<Exception>(() => SecureData.Decrypt(text));
		}
	}
}
