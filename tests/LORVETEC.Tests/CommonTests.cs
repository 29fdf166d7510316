/*
 * Checks the log writer: a file path with true as third argument starts the log afresh, without it
 * appends, and each line starts with the text then " -> ". The short forms write <application
 * folder><program name without .exe>.log.
 */
using System;
using System.IO;
using LORVETEC.Common;
using Xunit;

namespace LORVETEC.Tests
{
	public class CommonTests
	{
		[Fact]
		public void WriteLine_CreatesOrAppendsTheLog()
		{
			// A unique temporary name, so no earlier run's log is read.
			string sFile = Path.Combine(Path.GetTempPath(), "obdatia_" + Guid.NewGuid().ToString("N") + ".log");
			try
			{
				ObdaTia.WriteLine(sFile, "uno", true);
				ObdaTia.WriteLine(sFile, "dos");
				string[] pLines = File.ReadAllLines(sFile);
				Assert.Equal(2, pLines.Length);
				Assert.StartsWith("uno -> ", pLines[0]);
				Assert.StartsWith("dos -> ", pLines[1]);

				// With true the log is started again, so only the "tres" line is left.
				ObdaTia.WriteLine(sFile, "tres", true);
				Assert.Single(File.ReadAllLines(sFile));
			}
			finally
			{
				File.Delete(sFile);
			}
		}

		[Fact]
		public void WriteLine_ShortFormsWriteTheProgramLogBesideIt()
		{
			string sName = AppDomain.CurrentDomain.FriendlyName;
			if (sName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
				sName = sName.Substring(0, sName.Length - 4);
			string sFile = AppDomain.CurrentDomain.BaseDirectory + sName + ".log";

			ObdaTia.WriteLine("primero", true);
			ObdaTia.WriteLine("segundo");
			string[] pLines = File.ReadAllLines(sFile);
			Assert.Equal(2, pLines.Length);
			Assert.StartsWith("segundo -> ", pLines[1]);
			File.Delete(sFile);
		}
	}
}
