/*
 * Tests how the key-value store treats a repeated key under its Overwrite switch, and how it
 * treats a null key.
 */
using Quadato.Installer.Data;
using Xunit;

public class DataListTests
{
    [Fact]
    public void Add_WithOverwrite_ReplacesAndReportsIt()
    {
        var list = new DataList();

        // Add returns true only when it replaced a stored value, so the first add of a key gives
        // false.
        Assert.False(list.Add("Company", "A"));
        Assert.True(list.Add("Company", "B"));
        Assert.Equal("B", list.Value("Company"));
    }

    [Fact]
    public void Add_WithoutOverwrite_KeepsStoredValueButFillsAnEmptyOne()
    {
        var list = new DataList { Overwrite = false };
        list.Add("Company", "A");
        list.Add("Empty", "");

        // Without Overwrite a stored non-empty value stays, but an empty one is still filled.
        Assert.False(list.Add("Company", "B"));
        Assert.Equal("A", list.Value("Company"));
        Assert.True(list.Add("Empty", "C"));
        Assert.Equal("C", list.Value("Empty"));
    }

    [Fact]
    public void NullKey_IsSwallowed()
    {
        var list = new DataList();

        Assert.False(list.Add(null, "A"));
        Assert.Null(list.Value(null));
        Assert.Null(list.Value("unknown"));
    }
}
