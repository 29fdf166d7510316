using System;
using System.IO;
using System.Xml;
using LORVETEC.Data;
using LORVETEC.Utils;
using Xunit;

namespace LORVETEC.Tests
{
	public class HelpersTests
	{
		public struct tPt { public double x, y; }

		public class cParams
		{
			public string Name;
			public double[] Values;
			public tPt Origin;
			public cParams Child;
		}

		[Fact]
		public void ClassHelper_CopiesIntoStructsReallocsAndConvertsLeniently()
		{
			byte[] pBytes = new byte[32];
			Buffer.BlockCopy(new double[] { 1, 2, 3, 4 }, 0, pBytes, 0, 32);
			tPt[] pPoints = new tPt[2];
			ClassHelper.Copy(pBytes, 0, pPoints, 0, 32);
			Assert.Equal(3.0, pPoints[1].x);
			Assert.Equal(4.0, pPoints[1].y);

			Assert.Equal(new byte[] { 0, 0, 7, 8 }, (byte[])ClassHelper.Realloc(new byte[] { 7, 8 }, 4, true));
			Assert.Equal(new int[] { 7, 0 }, (int[])ClassHelper.Realloc(new int[] { 7 }, 2));
			Assert.Equal(3, ((byte[])ClassHelper.Realloc(null, 3)).Length);

			Assert.Equal(12, ClassHelper.ToInt32(" 12 "));
			Assert.Equal(4, ClassHelper.ToInt32("3.6"));
			Assert.Equal(0, ClassHelper.ToInt32(DBNull.Value));
			Assert.Equal(0, ClassHelper.ToInt32("abc"));
			Assert.Equal(1.5, ClassHelper.ToDouble("1.5"));
			Assert.Equal(1.5, ClassHelper.ToDouble("1,5"));
			Assert.Equal(0.0, ClassHelper.ToDouble((object)null));
			Assert.Equal(2.0, ClassHelper.ToDouble((object)2));
		}

		[Fact]
		public void XmlSerializer_RoundTripsThroughTheGpcParametersElement()
		{
			cParams oParams = new cParams { Name = "Vías", Values = new double[] { 1.5, -2 }, Origin = new tPt { x = 3, y = 4 }, Child = new cParams { Name = "hijo" } };
			StringWriter oText = new StringWriter();
			XmlTextWriter oWriter = new XmlTextWriter(oText);
			oWriter.WriteStartElement("GpcParameters");
			oWriter.WriteNode(new XmlTextReader(new StringReader(XmlSerializer.Serialize(oParams, "Opciones"))), false);
			oWriter.WriteEndElement();
			oWriter.Close();

			// Reads it as IGpcProgram.Serialize(XmlTextReader) does.
			XmlTextReader oReader = new XmlTextReader(new StringReader(oText.ToString()));
			oReader.Read();
			oReader.Read();
			Assert.Equal("ObjectPersistency", oReader.LocalName);
			string sName = oReader.GetAttribute("Name");
			cParams oCopy = (cParams)XmlSerializer.DeSerialize(oReader.ReadOuterXml(), sName);
			Assert.Equal("Opciones", sName);
			Assert.Equal("Vías", oCopy.Name);
			Assert.Equal(new double[] { 1.5, -2 }, oCopy.Values);
			Assert.Equal(4.0, oCopy.Origin.y);
			Assert.Equal("hijo", oCopy.Child.Name);
			Assert.Null(XmlSerializer.DeSerialize(XmlSerializer.Serialize(null, "Nada"), "Nada"));
		}

		[Fact]
		public void ResourceHelper_GivesSpanishStringsAndSavesFiles()
		{
			ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
			Assert.True(ResourceHelper.IsInitiated());
			Assert.Equal("Archivos shape (*.shp)|*.shp", ResourceHelper.GetString("Documents.FileFilterExtension_SHP"));
			Assert.Equal("No se ha podido borrar la tabla 'vias': bloqueada",
				string.Format(ResourceHelper.GetString("Versioning.PromptDropTableError"), "vias", "bloqueada"));
			Assert.Equal("No.Existe", ResourceHelper.GetString("No.Existe"));
			Assert.Equal(2, FileHelper.GetFilterIndex("C:/tt.dgn", ResourceHelper.GetString("Documents.FilterExtensions")));

			Assert.EndsWith(".res", FileHelper.GetTempFileName("res"));
			Assert.EndsWith(".res", FileHelper.GetTempFileName(".res"));
			string sDirectory = FileHelper.NormalizeDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
			string sFile = sDirectory + "a.res";
			Directory.CreateDirectory(sDirectory);
			string sBeside = Path.Combine(Path.GetDirectoryName(typeof(ResourceHelper).Assembly.Location), "HelpersTests.tmp");
			try
			{
				Assert.True(ResourceHelper.SaveFile("Strings.resources", sFile));
				Assert.Equal(0xBEEFCACE, BitConverter.ToUInt32(File.ReadAllBytes(sFile), 0));
				File.WriteAllText(sBeside, "plantilla");
				Assert.True(ResourceHelper.SaveFile("HelpersTests.tmp", sFile));
				Assert.Equal("plantilla", File.ReadAllText(sFile));
				Assert.False(ResourceHelper.SaveFile("NoExiste.dgn", sFile));

				FileUtils.DeleteFiles(FileHelper.UnnormalizeDirectory(sDirectory) + "\\*.res");
				Assert.False(File.Exists(sFile));
			}
			finally
			{
				Directory.Delete(sDirectory, true);
				File.Delete(sBeside);
			}
		}
	}
}
