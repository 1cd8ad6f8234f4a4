/*
 * Exercises SettingMgr against a real key under HKEY_LOCAL_MACHINE. The key is deleted before and
 * after each test, so no test sees another's values. The tests cover the defaults on a missing
 * key, MergeOldVersionRegister carrying old value names over to the new settings and removing
 * them, and properties reading back what was set.
 */
using System;
using LiveUpdate.Controller;
using Microsoft.Win32;
using Xunit;

namespace LiveUpdate.Tests
{
    public class SettingMgrTests : IDisposable
    {
        private const string KEY = @"Software\BRIVERIA\BRIVERIA Live Update";
        private const string FULL_KEY = @"HKEY_LOCAL_MACHINE\" + KEY;

        public SettingMgrTests()
        {
            // xunit builds a new instance for each test, so this runs before every test. Passing
            // false keeps DeleteSubKeyTree from throwing when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(KEY, false);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(KEY, false);
        }

        [Fact]
        public void FirstStartWithoutKeyGivesDefaults()
        {
            SettingMgr setting = new SettingMgr();
            setting.MergeOldVersionRegister();

            Assert.Equal(UpdateStrategy.Auto, setting.CriticalStrategy);
            Assert.Equal(UpdateStrategy.Choose, setting.RecommendStrategy);
            Assert.Equal(CheckFrequency.Every2Weeks, setting.CheckItemFrequency);
            Assert.Equal(UpdateFrequency.Everyday, setting.UpdateItemFrequency);
            Assert.Equal(UpdateTimePoint.Twelve, setting.UpdateItemTimePoint);
            Assert.Equal(DateTime.MinValue, setting.RecentCheckTime);
            // With no stored value, the test expects one empty name, not an empty array.
            Assert.Equal(new[] { "" }, setting.SelectedItemNames);
            Assert.True(setting.IsFirstRun);
        }

        [Theory]
        // The data are ints: under Mono xunit silently drops a theory whose data are enums of an
        // assembly carrying a WPF attribute (ThemeInfo).
        [InlineData(3 * 24 * 3600, (int)CheckFrequency.Every3Days)]
        [InlineData(5 * 24 * 3600, (int)CheckFrequency.Never)]
        public void MergeMovesOldValuesToNewNames(int seconds, int expected)
        {
            // The old values are ints. The assertions expect Critical_Update 1 to become Choose,
            // Recommended_Update 2 to become Never, Day 3 to become Tuesday and Time 7 to become
            // Seven.
            Registry.SetValue(FULL_KEY, "Critical_Update", 1);
            Registry.SetValue(FULL_KEY, "Recommended_Update", 2);
            Registry.SetValue(FULL_KEY, "Frequency", seconds);
            Registry.SetValue(FULL_KEY, "Day", 3);
            Registry.SetValue(FULL_KEY, "Time", 7);

            SettingMgr setting = new SettingMgr();
            setting.MergeOldVersionRegister();

            Assert.Equal(UpdateStrategy.Choose, setting.CriticalStrategy);
            Assert.Equal(UpdateStrategy.Never, setting.RecommendStrategy);
            Assert.Equal((CheckFrequency)expected, setting.CheckItemFrequency);
            Assert.Equal(UpdateFrequency.Tuesday, setting.UpdateItemFrequency);
            Assert.Equal(UpdateTimePoint.Seven, setting.UpdateItemTimePoint);
            // The key itself survives the merge, and only the old value names must be gone from
            // it.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KEY))
            {
                foreach (string old in new[] { "Critical_Update", "Recommended_Update", "Frequency", "Day", "Time" })
                {
                    Assert.Null(key.GetValue(old));
                }
            }
        }

        [Fact]
        public void WrittenValuesReadBack()
        {
            SettingMgr setting = new SettingMgr();
            setting.MergeOldVersionRegister();
            // A fixed time instead of DateTime.Now, so the read-back value can be compared
            // exactly.
            DateTime now = new DateTime(2026, 12, 13, 18, 30, 0);

            setting.SelectedItemNames = new[] { "BIOS", "Audio Driver" };
            setting.LastInstallTime = now;
            setting.IsFirstRun = false;

            Assert.Equal(new[] { "BIOS", "Audio Driver" }, setting.SelectedItemNames);
            Assert.Equal(now, setting.LastInstallTime);
            Assert.False(setting.IsFirstRun);
        }
    }
}
