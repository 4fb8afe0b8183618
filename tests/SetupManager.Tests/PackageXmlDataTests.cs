/*
 * Tests the package reader against setup.xml fragments written into a temporary folder of each
 * test instance, which Dispose deletes with its contents. The tests cover the feature, language
 * and product lists and the logging of a missing file. They also cover how each exported property
 * type turns an environment variable, the Company value and the UI culture into a value. Changed
 * cultures and variables are restored in finally blocks.
 */
using System;
using System.Globalization;
using System.IO;
using Quadato.Installer.XmlData;
using Xunit;

public class PackageXmlDataTests : IDisposable
{
    private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "PackageXmlDataTests" + Guid.NewGuid().ToString("N"));

    public PackageXmlDataTests()
    {
        Directory.CreateDirectory(m_Dir);
    }

    public void Dispose()
    {
        Directory.Delete(m_Dir, true);
    }

    /// <summary>
    /// Wraps the fragment in a Settings root. The filter goes through as the third argument and, as
    /// the first test shows, selects feature keys by regular expression.
    /// </summary>
    private PackageXmlData Load(string settings, string filter = null)
    {
        File.WriteAllText(Path.Combine(m_Dir, "setup.xml"), "<Settings>" + settings + "</Settings>");
        return new PackageXmlData(m_Dir, "setup.xml", filter);
    }

    [Fact]
    public void ReadsDataFeaturesWithFilterMatches_LanguageIdsAndProductInfo()
    {
        var data = Load(
            "<DataInfo><Info Feature='T0'>Parts</Info><Info Feature='X1'>Drawings</Info><Info Feature='T2'/></DataInfo>" +
            "<UiLanguageInfo><Info Id='1031'/><Info Id='1033'/></UiLanguageInfo>" +
            "<ProductInfo><Info Name='Company'>Northwind</Info><Info Name='InternalName'>Client</Info></ProductInfo>",
            "^T");

        // DataFeatures lists every key whatever the filter, while GetRegExpMatches keeps only T0
        // and T2, the keys matching ^T; the empty T2 element still counts.
        Assert.Equal("T0;X1;T2", data.GetData("DataFeatures"));
        Assert.Equal("Parts", data.GetData("T0"));
        Assert.Equal(new[] { "T0", "T2" }, data.GetRegExpMatches());
        Assert.Equal("1031;1033", data.GetData("LanguageUids"));
        Assert.Equal("Northwind", data.GetData("Company"));
        Assert.Equal("Client", data.GetData("InternalName"));
    }

    [Fact]
    public void ResolvesEachExportedPropertyType()
    {
        // A unique variable name avoids clashing with a real one, and de-DE decides which
        // measurement entry type 600 yields.
        string variable = "SETUPTEST_" + Guid.NewGuid().ToString("N");
        string root = Path.Combine(m_Dir, "root");
        Environment.SetEnvironmentVariable(variable, root);
        CultureInfo culture = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        try
        {
            var data = Load(
                "<ProductInfo><Info Name='Company'>Northwind</Info></ProductInfo>" +
                "<ExportedProperties>" +
                "<Property Name='P0' Type='0'>literal</Property>" +
                "<Property Name='P100' Type='100'>" + variable + "</Property>" +
                "<Property Name='P200' Type='200'>" + variable + "</Property>" +
                "<Property Name='P300' Type='300'>" + variable + "</Property>" +
                "<Property Name='P301' Type='301'>" + variable + "</Property>" +
                "<Property Name='P500' Type='500' DefaultKey='Company' DefaultValue='Default Co'>HKEY_LOCAL_MACHINE\\Software\\None</Property>" +
                "<Property Name='P600' Type='600'>;mm;inch;</Property>" +
                "<Property Name='P700' Type='700'></Property>" +
                "<Property Name='P999' Type='999'>x</Property>" +
                "</ExportedProperties>");

            Assert.Equal("literal", data.GetData("P0"));
            // Types 100 to 301 all start at the variable's path plus the Company value, and 200,
            // 300 and 301 then add O_Data, Data and Settings.
            Assert.Equal(Path.Combine(root, "Northwind"), data.GetData("P100"));
            Assert.Equal(Path.Combine(root, "Northwind", "O_Data"), data.GetData("P200"));
            Assert.Equal(Path.Combine(root, "Northwind", "Data"), data.GetData("P300"));
            Assert.Equal(Path.Combine(root, "Northwind", "Settings"), data.GetData("P301"));
            Assert.Equal("Default Co", data.GetData("P500"));
            // Under de-DE the list ;mm;inch; gives mm, while the en-US test below gets inch from
            // mm;inch.
            Assert.Equal("mm", data.GetData("P600"));
            // An empty type 700 gives "0", and the unknown type 999 gives no value and a log line
            // rather than an exception.
            Assert.Equal("0", data.GetData("P700"));
            Assert.Null(data.GetData("P999"));
            Assert.Contains("Property type 999 not defined", data.Logging);
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
            Environment.SetEnvironmentVariable(variable, null);
        }
    }

    [Fact]
    public void UnsetVariable_FallsBackToDriveC_AndKeepsTheLaterProperties()
    {
        string variable = "SETUPTEST_UNSET_" + Guid.NewGuid().ToString("N");

        var data = Load(
            "<ProductInfo><Info Name='Company'>Northwind</Info></ProductInfo>" +
            "<ExportedProperties>" +
            "<Property Name='P200' Type='200'>" + variable + "</Property>" +
            "<Property Name='P303' Type='303'>" + variable + "</Property>" +
            "<Property Name='P0' Type='0'>literal</Property>" +
            "</ExportedProperties>");

        // With the variable unset, types 200 and 303 root at c: instead, and P0, which comes after
        // them, is still read.
        Assert.Equal(Path.Combine("c:", "Northwind", "O_Data"), data.GetData("P200"));
        Assert.Equal(Path.Combine("c:", "Northwind", "Settings"), data.GetData("P303"));
        Assert.Equal("literal", data.GetData("P0"));
    }

    [Fact]
    public void Measurement_TakesTheSecondValueForUsEnglish()
    {
        CultureInfo culture = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        try
        {
            var data = Load("<ExportedProperties><Property Name='P600' Type='600'>mm;inch</Property></ExportedProperties>");

            Assert.Equal("inch", data.GetData("P600"));
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }

    [Fact]
    public void MissingFile_IsLoggedAndGivesNoData()
    {
        // A missing file gives no data and a log line naming its full path, rather than an
        // exception.
        var data = new PackageXmlData(m_Dir, "missing.xml");

        Assert.Null(data.GetData("DataFeatures"));
        Assert.Contains("File " + Path.Combine(m_Dir, "missing.xml") + " not found", data.Logging);
    }
}
