/*
 * Tests the list-like view-model types. Append and Copy of the two list classes take over the
 * source's own item objects, and a copy from itself empties the list. The combo box store drops
 * only exact duplicates, and Reset turns a progress record back into an empty bar counting up.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Quadato.SetupManager;
using Xunit;

public class CollectionTests
{
    [Fact]
    public void LanguageInfoList_CopyAndAppendShareItems_CopyOfItselfEmpties()
    {
        var german = new LanguageInfo { Id = 1031 };
        var english = new LanguageInfo { Id = 1033 };
        var source = new LanguageInfoList(german);
        var target = new LanguageInfoList(english);

        // Append keeps the target's items first, so the order is english, then german.
        target.Append(source);
        Assert.Equal(new[] { english, german }, target);
        // Copy replaces rather than adds, and Assert.Same shows the one item left is the source's
        // own object, so its Checked state is shared.
        target.Copy(source);
        Assert.Same(german, Assert.Single(target));
        german.Checked = true;
        Assert.True(target[0].Checked);

        target.Copy(target);
        Assert.Empty(target);
    }

    [Fact]
    public void DataInfoList_CopySharesItems_CopyOfItselfEmpties()
    {
        var data = new DataInfo { Feature = "T0" };
        var source = new DataInfoList { data };
        var target = new DataInfoList { new DataInfo { Feature = "T1" } };

        target.Copy(source);
        Assert.Same(data, Assert.Single(target));

        target.Copy(target);
        Assert.Empty(target);
    }

    [Fact]
    public void ComboBoxData_IgnoresExactDuplicates_ClearResetsSelection()
    {
        var combo = new ComboBoxData();
        // The duplicate check is case sensitive: the second x64 is dropped, but X64 is kept.
        combo.Add("x64");
        combo.Add("x64");
        combo.Add("X64");
        combo.Selected = 1;

        Assert.Equal(new[] { "x64", "X64" }, combo.ValueList);
        combo.Remove("Win32");
        combo.Remove("X64");
        Assert.Equal(new[] { "x64" }, combo.ValueList);

        combo.Clear();
        Assert.Empty(combo.ValueList);
        Assert.Equal(0, combo.Selected);
    }

    [Fact]
    public void ProgressInfo_ResetGivesAnEmptyForwardBar_ValueAndMaximumNotify()
    {
        // Every field starts away from its reset value, so each assertion below proves Reset set
        // it.
        var progress = new ProgressInfo { Value = 5, Maximum = 10, Step = -1, Up = false, ScriptInProgress = true, EnableActionData = true };
        var changed = new List<string>();
        progress.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        progress.Reset();

        Assert.Equal(0, progress.Value);
        Assert.Equal(0, progress.Maximum);
        Assert.Equal(0, progress.Step);
        Assert.True(progress.Up);
        Assert.False(progress.ScriptInProgress);
        Assert.False(progress.EnableActionData);
        Assert.Contains("Value", changed);
        Assert.Contains("Maximum", changed);
    }
}
