/*
 * Checks BinarySizeFormat's two Format overloads and ConvertToBytes against inline cases.
 */
using Talsatia.Common;
using Xunit;

namespace FTPMonitor.Tests
{
	public class BinarySizeFormatTests
	{
		/// <summary>
		/// The cases fix the rules. Below 1024 bytes the text stays in Bytes, except 0, which reads
		/// 0 KB. Small values get two decimals and larger ones are whole and rounded up: 10241
		/// bytes is 10.0009 KB, shown as 11 KB. 1024000 bytes, exactly 1000 KB, is already shown as
		/// 0.98 MB.
		/// </summary>
		[Theory]
		[InlineData(0UL, "0 KB")]
		[InlineData(1023UL, "1023 Bytes")]
		[InlineData(1536UL, "1.50 KB")]
		[InlineData(10241UL, "11 KB")]
		[InlineData(1024000UL, "0.98 MB")]
		[InlineData(102400001UL, "98 MB")]
		[InlineData(1073741824UL, "1.00 GB")]
		public void FormatPicksTheUnitByMagnitude(ulong bytes, string text)
		{
			Assert.Equal(text, BinarySizeFormat.Format(bytes));
		}

		/// <summary>
		/// A given unit is kept even when small, so 1 byte reads 1 KB. An unknown unit name falls
		/// back to Bytes, and Percent leaves the number as it is.
		/// </summary>
		[Theory]
		[InlineData(1UL, "Kilobytes", "1 KB")]
		[InlineData(1536UL, "Kilobytes", "1.50 KB")]
		[InlineData(3145728UL, "Megabytes", "3.00 MB")]
		[InlineData(1073741824UL, "Gigabytes", "1.00 GB")]
		[InlineData(42UL, "Percent", "42 Percent")]
		[InlineData(42UL, "Other", "42 Bytes")]
		public void FormatInGivenUnits(ulong bytes, string units, string text)
		{
			Assert.Equal(text, BinarySizeFormat.Format(bytes, units));
		}

		/// <summary>
		/// Short and long unit names give the same factor of 1024 per step.
		/// </summary>
		[Theory]
		[InlineData("Bytes", 5UL)]
		[InlineData("KB", 5120UL)]
		[InlineData("Kilobytes", 5120UL)]
		[InlineData("MB", 5242880UL)]
		[InlineData("Gigabytes", 5368709120UL)]
		[InlineData("Percent", 5UL)]
		public void ConvertToBytesTakesShortAndLongUnits(string units, ulong bytes)
		{
			Assert.Equal(bytes, BinarySizeFormat.ConvertToBytes(5, units));
		}
	}
}
