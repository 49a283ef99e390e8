using System;

namespace Talsatia.Common
{
	/// <summary>
	/// Some helper static functions for formatting and converting 
	/// binary values to different units
	/// </summary>
	public class BinarySizeFormat
	{
		/// <summary>
		/// Thresholds are inclusive and contiguous: 1023 bytes, 1024-10239 KB with decimals,
		/// 10240-1023999 whole KB, 1024000-102399999 MB with decimals, then whole MB up to
		/// 1023999999. Above that everything is GB.
		/// </summary>
		private static UInt64 MAX_BYTES = 1023;
		private static UInt64 MIN_KB_DEC = 1024;
		private static UInt64 MAX_KB_DEC = 10239;
		private static UInt64 MIN_KB = 10240;
		private static UInt64 MAX_KB = 1023999;
		private static UInt64 MIN_MB_DEC = 1024000;
		private static UInt64 MAX_MB_DEC = 102399999;
		private static UInt64 MIN_MB = 102400000;
		private static UInt64 MAX_MB = 1023999999;

		/// <summary>
		/// Dynamically format binary values based on its magnitude
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public static string Format( UInt64 bytes )
		{
			try
			{
				// LCID 1033 is en-US, so the "n" format always uses a comma group separator and a
				// period decimal point whatever the user's locale.
				System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);
				System.Globalization.NumberFormatInfo nfi = ci.NumberFormat;
				
				// Special case for zero
				if( bytes == 0 )
				{
					// Zero reports as "0 KB" rather than "0 Bytes", matching GetUnits which
					// returns "KB" for zero.
					return "0 KB";
				}
				// format with bytes
				if( bytes <= MAX_BYTES )
				{
					return "" + bytes + " Bytes";
				}
				// format with KB to 1 decimal
				if( bytes >= MIN_KB_DEC && bytes <= MAX_KB_DEC )
				{
					// The "n" format gives two decimals, e.g. 1536 bytes becomes "1.50 KB".
					double kb = (double)bytes / 1024.0;
					string s = kb.ToString( "n", nfi );
					return s + " KB";
				}
				// format with KB
				if( bytes >= MIN_KB && bytes <= MAX_KB )
				{
					long remainder;
					long d;
					d = System.Math.DivRem( (long)bytes, 1024, out remainder );
					// Rounds up so any partial kilobyte counts as a whole one, e.g. 10241 bytes
					// gives 11 KB rather than 10 KB.
					if( remainder > 0 ) d++;
					return "" + d +" KB";
				}
				// format with MB to 2 decimals
				if( bytes >= MIN_MB_DEC && bytes <= MAX_MB_DEC )
				{
					// MB decimals start at 1024000, not 1048576, so e.g. 1024000 bytes shows as
					// "0.98 MB".
					double mb = (double)bytes / 1024.0 / 1024.0;
					string s = mb.ToString( "n", nfi );
					return s + " MB";
				}
				// format with MB
				if( bytes >= MIN_MB && bytes <= MAX_MB )
				{
					long remainder;
					long d;
					d = System.Math.DivRem( (long)bytes, 1024*1024, out remainder );
					// Rounds up as in the KB branch, e.g. 102400001 bytes gives 98 MB.
					if( remainder > 0 ) d++;
					return "" + d +" MB";
				}
				// format with GB to 2 decimals
				double gb = (double)bytes / 1024.0 / 1024.0 / 1024.0;
				string t = gb.ToString( "n", nfi );
				return t + " GB";
			}
			catch( Exception )
			{
				// Any failure falls back to the raw byte count so the caller always gets a string.
				return "" + bytes + " Bytes";
			}
		}

		/// <summary>
		/// Format the binary value in the specified units
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="units"></param>
		/// <returns></returns>
		public static string Format( UInt64 bytes, string units )
		{
			try
			{
				System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);
				System.Globalization.NumberFormatInfo nfi = ci.NumberFormat;

				// Units here are the long names ("Kilobytes" etc.) as produced by
				// GetUnitsDescription, not the short ones.
				if( units == "Bytes" )
				{
					return "" + bytes + " Bytes";
				}
				// format with KB
				if( units == "Kilobytes" )
				{
					// Values outside the decimal range, including ones under 1024, are rounded up
					// to whole KB, so 1 byte shows as "1 KB".
					if( bytes >= MIN_KB_DEC && bytes <= MAX_KB_DEC )
					{
						double kb = (double)bytes / 1024.0;
						string s = kb.ToString( "n", nfi );
						return s + " KB";
					}
					long remainder;
					long d;
					d = System.Math.DivRem( (long)bytes, 1024, out remainder );
					if( remainder > 0 )d++;
					return "" + d +" KB";
				}
				// format with MB
				if( units == "Megabytes" )
				{
					if( bytes >= MIN_MB_DEC && bytes <= MAX_MB_DEC )
					{
						double mb = (double)bytes / 1024.0 / 1024.0;
						string s = mb.ToString( "n", nfi );
						return s + " MB";
					}
					long remainder;
					long d;
					d = System.Math.DivRem( (long)bytes, 1024*1024, out remainder );
					if( remainder > 0 )d++;
					return "" + d +" MB";
				}
				// format with GB to 2 decimals
				if( units == "Gigabytes" )
				{
					double gb = (double)bytes / 1024.0 / 1024.0 / 1024.0;
					string t = gb.ToString( "n", nfi );
					return t + " GB";
				}

				// bogus value is a percentage
				if( units == "Percent" )
				{
					// The value is passed through unchanged with a "Percent" suffix.
					return "" + bytes + " Percent";
				}

				// default to bytes
				return "" + bytes + " Bytes";
			}
			catch( Exception )
			{
				return "" + bytes + " Bytes";
			}
	}

		/// <summary>
		/// Conver value to bytes from the specified units
		/// </summary>
		/// <param name="val"></param>
		/// <param name="units"></param>
		/// <returns></returns>
		public static UInt64 ConvertToBytes( UInt64 val, string units )
		{
			// Accepts both short and long unit names. Unrecognized units return the value
			// unchanged.
			if( units == "Bytes" )
			{
				return val;
			}
			else if( units == "KB" || units == "Kilobytes" )
			{
				return 1024 * val;
			}
			else if( units == "MB" || units == "Megabytes" )
			{
				// The multiplication is done in UInt64 because val is UInt64, so large values wrap
				// silently in an unchecked context instead of throwing.
				return 1024*1024 * val;
			}
			else if( units == "GB" || units == "Gigabytes" )
			{
				return 1024*1024*1024 * val;
			}
			return val;
		}

		/// <summary>
		/// Get dynamic binary units based on a value
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		public static string GetUnits( UInt64 val )
		{
			// Mirrors the range checks in Format(UInt64) so the unit returned matches the one that
			// method would print.
			try
			{
				// Special case for zero
				if( val == 0 )
				{
					return "KB";
				}
				// format with bytes
				if( val <= MAX_BYTES )
				{
					return "Bytes";
				}
				// format with KB to 1 decimal
				if( val >= MIN_KB_DEC && val <= MAX_KB_DEC )
				{
					return "KB";
				}
				// format with KB
				if( val >= MIN_KB && val <= MAX_KB )
				{
					return "KB";
				}
				// format with MB to 2 decimals
				if( val >= MIN_MB_DEC && val <= MAX_MB_DEC )
				{
					return "MB";
				}
				// format with MB
				if( val >= MIN_MB && val <= MAX_MB )
				{
					return "MB";
				}
				// format with GB to 2 decimals
				return "GB";
			}
			catch( Exception )
			{
				return "Bytes";
			}
		}

		/// <summary>
		/// Convert value to the specified units
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="units"></param>
		/// <returns></returns>
		public static double ConvertToUnits( UInt64 bytes, string units )
		{
			// Takes short unit names ("KB", "MB", "GB"), unlike Format(UInt64, string) which takes
			// long ones.
			try
			{
				System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);
				System.Globalization.NumberFormatInfo nfi = ci.NumberFormat;

				if( units == "Bytes" )
				{
					return bytes;
				}
				// format with KB
				if( units == "KB" )
				{
					if( bytes >= MIN_KB_DEC && bytes <= MAX_KB_DEC )
					{
						double kb = (double)bytes / 1024.0;
						// Formatting to "n" and parsing back rounds the result to two decimals,
						// e.g. 1536 bytes gives 1.5. This relies on the same en-US format info for
						// both steps, so the thousands comma parses back.
						string s = kb.ToString( "n", nfi );
						return Convert.ToDouble( s, nfi );
					}
					long remainder;
					long d;
					d = System.Math.DivRem( (long)bytes, 1024, out remainder );
					if( remainder > 0 )d++;
					return d;
				}
				// format with MB
				if( units == "MB" )
				{
					if( bytes >= MIN_MB_DEC && bytes <= MAX_MB_DEC )
					{
						double mb = (double)bytes / 1024.0 / 1024.0;
						string s = mb.ToString( "n", nfi );
						return Convert.ToDouble( s, nfi );
					}
					long remainder;
					long d;
					d = System.Math.DivRem( (long)bytes, 1024*1024, out remainder );
					if( remainder > 0 )d++;
					return d;
				}
				// format with GB to 2 decimals
				if( units == "GB" )
				{
					double gb = (double)bytes / 1024.0 / 1024.0 / 1024.0;
					string t = gb.ToString( "n", nfi );
					return Convert.ToDouble( t, nfi );
				}

				// bogus value is a percentage
				if( units == "Percent" )
				{
					return bytes;
				}

				// default to bytes
				return bytes;
			}
			catch( Exception )
			{
				return bytes;
			}
		}

		/// <summary>
		/// Convert raw format to formatted value
		/// </summary>
		/// <param name="units"></param>
		/// <returns></returns>
		public static string GetUnitsDescription( string units )
		{
			// Maps short unit names to their long forms. Anything else passes through unchanged.
			if( units == "KB" )
			{
				return "Kilobytes";
			}
			if( units == "MB" )
			{
				return "Megabytes";
			}
			if( units == "GB" )
			{
				return "Gigabytes";
			}

			// default to the unit value
			return units;
		}

		public static string FormatBytes( UInt64 bytes )
		{
			// Uses the current culture for the group separator, unlike the other methods, which
			// use en-US.
			return bytes.ToString( "#,##0" ) + " bytes";
		}
	}
}
