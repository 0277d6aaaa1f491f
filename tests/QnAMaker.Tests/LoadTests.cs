/*
 * Checks that Load reads QnA.json from the folder of the plug-in's assembly and fails without it;
 * parallel runs are off because both test classes share that one file.
 */
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoadTests
{
    internal static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(QnAMaker).Assembly.Location), "QnA.json");

    [Fact]
    public void LoadReadsTheSettingsBesideTheDll()
    {
        var result = new QnAMaker().Load();

        Assert.True(result.Item1);
        Assert.Equal("QnA Maker Virtual Agent", result.Item2.Name);
        Assert.Equal("1.0.3", result.Item2.Version);
    }

    [Fact]
    public void LoadFailsWithoutSettings()
    {
        string settings = File.ReadAllText(SettingsPath);
        File.Delete(SettingsPath);
        try
        {
            Assert.False(new QnAMaker().Load().Item1);
        }
        finally
        {
            // The finally restores the file so that later tests can still load.
            File.WriteAllText(SettingsPath, settings);
        }
    }
}
