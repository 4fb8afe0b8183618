/*
 * Tests the setup.xml data feature reader and the product property set the Properties page binds
 * to. SetupXmlSettings must keep document order and give an empty MaxPath for a missing attribute
 * or feature. ProductProperties must route each installer name to its own fixed entry, ignore
 * unknown names and keep its entry objects through Clear.
 */
using System.Linq;
using System.Xml.Linq;
using Quadato.SetupManager;
using Quadato.SetupXml;
using Xunit;

public class SetupXmlSettingsTests
{
    [Fact]
    public void ReadsDataFeaturesInOrderWithTheirMaxPath()
    {
        var settings = new SetupXmlSettings(XDocument.Parse(
            "<Settings><DataInfo>" +
            "<Info Feature='T1' MaxPath='Parts\\Standard'>Parts</Info>" +
            "<Info Feature='T0'/>" +
            "</DataInfo></Settings>"));

        // Initialize must run before the lists are read, because the constructor only stores the
        // document.
        settings.Initialize();

        // Order follows the document, so T1 comes before T0 rather than in key order.
        Assert.Equal(new[] { "T1", "T0" }, settings.SettingsDataInfo.Select(l => l.Key));
        Assert.Equal(new[] { "Parts", "" }, settings.SettingsDataInfo.Select(l => l.Value));
        Assert.Equal("Parts\\Standard", settings.GetMaxPath("T1"));
        // T0 exists without MaxPath and T9 not at all, and both give an empty string, never null.
        Assert.Equal("", settings.GetMaxPath("T0"));
        Assert.Equal("", settings.GetMaxPath("T9"));
    }
}

public class ProductPropertiesTests
{
    [Fact]
    public void SetProperty_RoutesByInstallerName_AndKeepsCurrentAndLastValues()
    {
        var props = new ProductProperties();
        var byName = new (string Name, ProductProperty Entry)[]
        {
            ("ESS_CMDSYSTEMROOT", props.SystemRoot), ("ESS_CMDDATACFGROOT", props.AddonRoot),
            ("ESS_CMDDATAROOT", props.DataRoot), ("ESS_CMDDATAROOTWRK", props.DataRootWrk),
            ("ESS_CMDCOMPANYCODE", props.CustomerCode), ("ESS_CMDSTATIONSETTINGS", props.StationSettings),
            ("ESS_CMDCOMPANYSETTINGS", props.CompanySettings), ("ESS_CMDUSERSETTINGS", props.UserSettings),
            ("ESS_CMDMEASUREMENT", props.Measurement), ("ESS_CMDONLINEHELP", props.OnlineHelp),
        };
        // Current and last values are set first so the test can show that SetProperty leaves them
        // alone.
        props.SystemRoot.CurrentValue = "C:\\Current";
        props.SystemRoot.LastValue = "C:\\Last";

        // Type 100 is passed for every name, so the routing can only come from the name; defval
        // and externalName are not stored.
        foreach (var p in byName)
            props.SetProperty(p.Name, "default", "value of " + p.Name, "App", 100, true);

        foreach (var p in byName)
        {
            Assert.Equal(p.Name, p.Entry.PropertyName);
            Assert.Equal("value of " + p.Name, p.Entry.StandardValue);
            Assert.True(p.Entry.IsVisible);
        }
        Assert.Equal("C:\\Current", props.SystemRoot.CurrentValue);
        Assert.Equal("C:\\Last", props.SystemRoot.LastValue);
    }

    [Fact]
    public void SetProperty_IgnoresAnUnknownName()
    {
        var props = new ProductProperties();

        // An unknown name returns before any entry is touched.
        props.SetProperty("ESS_UNKNOWN", "d", "v", "App", 0, true);

        Assert.All(new[] { props.SystemRoot, props.AddonRoot, props.DataRoot, props.DataRootWrk, props.CustomerCode,
                           props.StationSettings, props.CompanySettings, props.UserSettings, props.Measurement, props.OnlineHelp },
            e => { Assert.Equal("", e.PropertyName); Assert.Equal("", e.StandardValue); Assert.False(e.IsVisible); });
    }

    [Fact]
    public void Clear_EmptiesAndHidesTheSameEntries()
    {
        var props = new ProductProperties();
        // The entry is captured before Clear, so Assert.Same can show that Clear resets it in
        // place rather than replacing it.
        var dataRoot = props.DataRoot;
        props.SetProperty("ESS_CMDDATAROOT", "d", "D:\\Data", "App", 200, true);
        dataRoot.CurrentValue = "D:\\Data";
        dataRoot.LastValue = "E:\\Data";
        props.IsLastVersionSelectable = true;

        props.Clear();

        Assert.Same(dataRoot, props.DataRoot);
        Assert.Equal("", dataRoot.PropertyName);
        Assert.Equal("", dataRoot.CurrentValue);
        Assert.Equal("", dataRoot.StandardValue);
        Assert.Equal("", dataRoot.LastValue);
        Assert.False(dataRoot.IsVisible);
        Assert.False(props.IsLastVersionSelectable);
    }
}
