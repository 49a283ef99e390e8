/*
 * Sends mail with SMTPMail through the SMTP server on this machine, then checks what that server
 * stored, found by recipient address through TestEnv.MailsTo, or checks the exception SendMail
 * throws.
 */
using System;
using Talsatia.Common;
using Xunit;

namespace FTPMonitor.Tests
{
	public class SMTPMailTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test's addresses carry their own
		/// eight hex characters and MailsTo finds only that test's mails.
		/// </summary>
		readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

		[Fact]
		public void SendsOneMailToEachRecipientWithTheBodyIntact()
		{
			string a = "a" + id + "@example.com", b = "b" + id + "@example.com";
			SMTPMail mail = new SMTPMail();
			// The asserts below expect two separate mails for the semicolon-separated recipients,
			// the space dropped from the sender, the subject's CR LF removed so "Bcc: x" stays
			// inside the subject line, and body lines that start with a dot delivered unchanged.
			mail.SendMail("localhost", "monitor @example.com", "Monitor", a + "; " + b, "Sizes\r\nBcc: x", "first\r\n.second\r\n.");

			string[] mails = TestEnv.MailsTo(a);
			Assert.Single(mails);
			Assert.Single(TestEnv.MailsTo(b));
			Assert.Contains("To: " + b, mails[0]);
			Assert.Contains("From: Monitor <monitor@example.com>", mails[0]);
			Assert.Contains("Subject: SizesBcc: x", mails[0]);
			Assert.Contains("first\n.second\n.\n", mails[0].Replace("\r\n", "\n"));
		}

		[Fact]
		public void CredentialsGoOnlyOverTLS()
		{
			string a = "a" + id + "@example.com";
			SMTPMail mail = new SMTPMail();
			string sent = "";
			mail.PacketSent += p => sent += p + "\n";
			mail.Username = "mailuser";
			mail.Password = "mailpass";
			mail.SendMail("localhost", "monitor@example.com", a, "Sizes", "body");

			Assert.Single(TestEnv.MailsTo(a));
			// IndexOf gives -1 for a command never sent, so this passes only if STARTTLS went out
			// and came before AUTH LOGIN.
			Assert.InRange(sent.IndexOf("SEND:STARTTLS"), 0, sent.IndexOf("SEND:AUTH LOGIN"));
		}

		[Fact]
		public void AMailTheServerDefersAtTheEndOfItsDataThrows()
		{
			SMTPMail mail = new SMTPMail();
			Exception e = Assert.ThrowsAny<Exception>(() => mail.SendMail("localhost", "monitor@example.com", "busy" + id + "@example.com", "s", "m"));
			Assert.StartsWith("450 ", e.Message);
		}

		[Fact]
		public void UnreachableServerThrows()
		{
			SMTPMail mail = new SMTPMail();
			Exception e = Assert.ThrowsAny<Exception>(() => mail.SendMail("nohost.invalid", "a@example.com", "b@example.com", "s", "m"));
			Assert.Equal("Unable to connect to SMTP server 'nohost.invalid:25'", e.Message);
		}
	}
}
