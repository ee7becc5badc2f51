using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obvilix.Server.DBMaintenance;
using Xunit;

namespace Obvilix.Tests.DataStoreAccess
{
    public class DatabaseScriptsTests
    {
        class ScriptsOfCreate : DBCreate
        {
            public List<string> Scripts;
            public ScriptsOfCreate() : base("Data Source=127.0.0.1", null) { }
            protected override void DoCreateDatabase(List<string> scripts) { Scripts = scripts; }
        }

        class ScriptsOfUpgrade : DBUpgrade
        {
            public string From, To;
            public ScriptsOfUpgrade(string connStr) : base(connStr) { }
            protected override void DoUpgrade(string fromVersion, string toVersion) { From = fromVersion; To = toVersion; }
            public List<string> Select(string dir, string from, string to) { return GetUpgradeScriptFiles(dir, from, to); }
        }

        [Fact]
        public void CreateRunsTheShippedOperationalScriptWhichHoldsTheCheckedTables()
        {
            var create = new ScriptsOfCreate();
            create.HandleCreate();

            string script = Assert.Single(create.Scripts);
            string text = File.ReadAllText(script);
            Assert.Contains("CREATE TABLE [dbo].[tbl_Alerts]", text);
            Assert.Contains("CREATE TABLE [dbo].[tbl_DBVersion]", text);
        }

        [Fact]
        public void UnreachableServerCountsAsUnversionedAndUpgradesFromNothingToThisVersion()
        {
            var upgrade = new ScriptsOfUpgrade("Data Source=127.0.0.1,1;Initial Catalog=ObvilixCore;User ID=sa;Password=pw;Connect Timeout=5;Enlist=false");
            upgrade.HandleUpgrades();

            Assert.Equal(string.Empty, upgrade.From);
            Assert.Equal("4.50", upgrade.To);
            string script = Assert.Single(upgrade.Select(DBCommon.DBCommon.UpgradeScriptsPath, upgrade.From, upgrade.To));
            Assert.Equal("4.50", Path.GetFileName(Path.GetDirectoryName(script)));
        }

        [Fact]
        public void UpgradePicksTheFoldersAfterTheInstalledVersionUpToThisOneInOrder()
        {
            string root = Path.Combine(Path.GetTempPath(), "upgr" + Guid.NewGuid().ToString("N"));
            foreach (string version in new[] { "4.3", "4.4", "4.5", "4.6" })
            {
                Directory.CreateDirectory(Path.Combine(root, version));
                File.WriteAllText(Path.Combine(root, version, "10_b.sql"), "");
                File.WriteAllText(Path.Combine(root, version, "2_a.sql"), "");
            }
            try
            {
                var picked = new ScriptsOfUpgrade("Data Source=127.0.0.1").Select(root, "4.3", "4.5")
                    .Select(p => Path.GetFileName(Path.GetDirectoryName(p)) + "/" + Path.GetFileName(p));
                Assert.Equal(new[] { "4.4/2_a.sql", "4.4/10_b.sql", "4.5/2_a.sql", "4.5/10_b.sql" }, picked);
                Assert.Throws<ArgumentException>(() => new ScriptsOfUpgrade("Data Source=127.0.0.1").Select(Path.Combine(root, "none"), "4.3", "4.5"));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
