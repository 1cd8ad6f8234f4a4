/*
 * Checks MUIString lookups. An entry in the 1031 section wins, an id found only in 1033 falls back
 * to English, and an unknown id comes back unchanged.
 */
using System;
using System.IO;
using LiveUpdate.Utility;
using Xunit;

namespace LiveUpdate.Tests
{
    public class MUIStringTests
    {
        [Fact]
        public void UserLanguageThenEnglishThenId()
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestLang.ini"),
                "[1033]\nID_Btn_OK=OK\nID_Btn_Cancel=Cancel\n[1031]\nID_Btn_Cancel = Abbrechen\n");
            MUIString mui = new MUIString("TestLang.ini", 1031);

            Assert.Equal("Abbrechen", mui.GetString("ID_Btn_Cancel"));
            Assert.Equal("OK", mui.GetString("ID_Btn_OK"));
            Assert.Equal("ID_Unknown", mui.GetString("ID_Unknown"));
        }

        [Fact]
        public void ShippedLangIniIsBesideTheExe()
        {
            // Passes whether Lang.ini has a 1041 entry or falls back to 1033.
            MUIString mui = new MUIString("Lang.ini", 1041);

            Assert.Equal("BRIVERIA Live Update", mui.GetString("ID_Window_Title"));
        }
    }
}
