/*
 * Persists the updater's settings in the registry, where each property reads or writes one named
 * value on every access and the object keeps no state of its own. Enum settings are stored as
 * DWORD integers of their enum values, the two timestamps as QWORD tick counts, and the selected
 * item names as one semicolon-joined string. Current values carry a _2 suffix.
 * MergeOldVersionRegister moves any value still under the unsuffixed old name into its _2
 * counterpart through the same setters, then deletes the old one. The enums at the end define the
 * integer codes those values hold.
 */
using System;
using Microsoft.Win32;

namespace LiveUpdate.Controller
{
    /// <summary>
    /// Reads and writes the update settings as values under HKLM\Software\BRIVERIA\BRIVERIA Live
    /// Update. MergeOldVersionRegister, which runs first at every start, creates the key where it
    /// is missing, and every getter falls back to a fixed default when the value is absent, so a
    /// fresh machine needs no setup.
    /// </summary>
    public class SettingMgr
    {
        /// <summary>
        /// Each old value is read with int.MinValue as the default, so an absent value is skipped.
        /// A present one is converted, written through the matching property setter and then
        /// deleted, so a second run finds nothing left and does nothing. Old values are copied as
        /// raw integers without range checks, except Frequency, which is translated below.
        /// </summary>
        public void MergeOldVersionRegister()
        {
            RegistryKey LocalMachine = Microsoft.Win32.Registry.LocalMachine;
            // Opened writable because the old values are deleted. It is created when it does not
            // exist yet, so on a first start the getters below read their defaults from it.
            RegistryKey BRIVERIA_LiveUpdate = LocalMachine.CreateSubKey("Software\\BRIVERIA\\BRIVERIA Live Update");
            object retValue;

            retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Critical_Update", int.MinValue);
            // The key exists after CreateSubKey, so no null reaches this unguarded cast. A stored
            // value that equals int.MinValue is treated the same as a missing one.
            if((int)retValue != int.MinValue)
            {
                this.CriticalStrategy = (UpdateStrategy)(int)retValue;
                // The old value is deleted only after the setter has written the _2 value, so a
                // failed write leaves it for the next start to migrate.
                BRIVERIA_LiveUpdate.DeleteValue("Critical_Update");
            }
            retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Recommended_Update", int.MinValue);
            if ((int)retValue != int.MinValue)
            {
                this.RecommendStrategy = (UpdateStrategy)(int)retValue;
                BRIVERIA_LiveUpdate.DeleteValue("Recommended_Update");
            }


            retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Frequency", int.MinValue);
            if ((int)retValue != int.MinValue)
            {
                // The old value counted seconds, while the new one holds a CheckFrequency value.
                // For example, 604800 (7 × 24 × 3600) matches the EveryWeek case and is stored as
                // 2 in Frequency_2.
                switch((int)retValue)
                {
                    case (1 * 24 * 3600):
                        this.CheckItemFrequency = CheckFrequency.EveryDay;
                        break;
                    case (3 * 24 * 3600):
                        this.CheckItemFrequency = CheckFrequency.Every3Days;
                        break;
                    case (7 * 24 * 3600):
                        this.CheckItemFrequency = CheckFrequency.EveryWeek;
                        break;
                    case (14 * 24 * 3600):
                        this.CheckItemFrequency = CheckFrequency.Every2Weeks;
                        break;
                    case (30 * 24 * 3600):
                        this.CheckItemFrequency = CheckFrequency.EveryMonth;
                        break;
                    case (60 * 24 * 3600):
                        this.CheckItemFrequency = CheckFrequency.Every2Months;
                        break;
                    // Any other count, such as 172800 for two days, has no matching case and maps
                    // to Never.
                    default:
                        this.CheckItemFrequency = CheckFrequency.Never;
                        break;
                }
                BRIVERIA_LiveUpdate.DeleteValue("Frequency");
            }

            retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Day", int.MinValue);
            if ((int)retValue != int.MinValue)
            {
                // Copied as the raw integer, so an old n becomes the UpdateFrequency whose value
                // is n: 0 is Everyday, and 1 to 7 are Sunday through Saturday.
                this.UpdateItemFrequency = (UpdateFrequency)(int)retValue;
                BRIVERIA_LiveUpdate.DeleteValue("Day");
            }

            retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Time", int.MinValue);
            if ((int)retValue != int.MinValue)
            {
                this.UpdateItemTimePoint = (UpdateTimePoint)(int)retValue;
                BRIVERIA_LiveUpdate.DeleteValue("Time");
            }

            BRIVERIA_LiveUpdate.Close();
        }


        /// <summary>
        /// Unset reads as Auto. The stored integer is cast to the enum without a range check, so a
        /// stored 7 comes back as an UpdateStrategy that has no named member.
        /// </summary>
        public UpdateStrategy CriticalStrategy
        {
            get
            {
                // The default applies when the value is missing; GetValue answers null instead
                // when the key itself is missing, which ?? turns into the default too. A value
                // that exists but is not a DWORD would make the int cast throw.
                object retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Critical_Update_2", int.MinValue) ?? int.MinValue;
                if ((int)retValue == int.MinValue)
                {
                    return UpdateStrategy.Auto;
                }
                else
                {
                    return (UpdateStrategy)(int)retValue;
                }
            }
            set
            {
                // Registry.SetValue with an int writes a DWORD and creates the key if it is
                // missing, so the setters also work before MergeOldVersionRegister has run.
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Critical_Update_2", (int)value);
            }
        }

        /// <summary>
        /// Unset reads as Choose; otherwise it works like CriticalStrategy on Recommended_Update_2.
        /// </summary>
        public UpdateStrategy RecommendStrategy
        {
            get
            {
                object retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Recommended_Update_2", int.MinValue) ?? int.MinValue;
                if ((int)retValue == int.MinValue)
                {
                    return UpdateStrategy.Choose;
                }
                else
                {
                    return (UpdateStrategy)(int)retValue;
                }
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Recommended_Update_2", (int)value);
            }
        }

        /// <summary>
        /// Stores the enum value, not a duration: EveryWeek is saved as 2, and unset reads as
        /// Every2Weeks, which is 3.
        /// </summary>
        public CheckFrequency CheckItemFrequency
        {
            get
            {
                object retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Frequency_2", int.MinValue) ?? int.MinValue;
                if ((int)retValue == int.MinValue)
                {
                    return CheckFrequency.Every2Weeks;
                }
                else
                {
                    return (CheckFrequency)(int)retValue;
                }
            }
            set
            {
                int val = (int)value;
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Frequency_2", val);
            }
        }

        /// <summary>
        /// Unset reads as Everyday, which is stored as 0.
        /// </summary>
        public UpdateFrequency UpdateItemFrequency
        {
            get
            {
                object retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Day_2", int.MinValue) ?? int.MinValue;
                if ((int)retValue == int.MinValue)
                {
                    return UpdateFrequency.Everyday;
                }
                else
                {
                    return (UpdateFrequency)(int)retValue;
                }
            }
            set
            {
                int val = (int)value;
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Day_2", val);
            }
        }

        /// <summary>
        /// Unset reads as Twelve, whose value is 12; each member's value equals the number in its
        /// name.
        /// </summary>
        public UpdateTimePoint UpdateItemTimePoint
        {
            get
            {
                object retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Time_2", int.MinValue) ?? int.MinValue;
                if ((int)retValue == int.MinValue)
                {
                    return UpdateTimePoint.Twelve;
                }
                else
                {
                    return (UpdateTimePoint)(int)retValue;
                }
            }
            set
            {
                int val = (int)value;
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Time_2", val);
            }
        }

        /// <summary>
        /// Stored as DateTime ticks, with long.MinValue as the absent marker, which reads as
        /// DateTime.MinValue. Writing DateTime.MinValue stores 0 ticks, and new DateTime(0) gives
        /// back that same value.
        /// </summary>
        public DateTime RecentCheckTime
        {
            get
            {
                object retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "LastCheckTime_2", long.MinValue) ?? long.MinValue;
                if ((long)retValue == long.MinValue)
                {
                    return DateTime.MinValue;
                }
                else
                {
                    // new DateTime(long) yields Kind Unspecified, so the stored time does not
                    // record whether it was local or UTC.
                    return new DateTime((long)retValue);
                }
            }
            set
            {
                // Without the explicit QWord kind, the long would not be saved as a QWORD, and the
                // getter's (long) unboxing cast needs one.
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "LastCheckTime_2", value.Ticks, RegistryValueKind.QWord);
            }
        }

        public DateTime LastInstallTime
        {
            get
            {
                object retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "LastInstallTime_2", long.MinValue) ?? long.MinValue;
                if ((long)retValue == long.MinValue)
                {
                    return DateTime.MinValue;
                }
                else
                {
                    return new DateTime((long)retValue);
                }
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "LastInstallTime_2", value.Ticks, RegistryValueKind.QWord);
            }
        }

        /// <summary>
        /// Item names travel as one semicolon-separated string, so a name that contains ';' comes
        /// back split in two.
        /// </summary>
        public string[] SelectedItemNames
        {
            get
            {
                // Split returns at least one element. A missing or empty value therefore yields an
                // array holding one empty string, not an empty array, and "A;B" yields ["A", "B"].
                return ((string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "CurrentUpdate_2", string.Empty) ?? string.Empty).Split(';');
            }
            set
            {
                string val = "";
                foreach (var it in value)
                {
                    val += it;
                    val += ";";
                }
                if (val.Length > 0)
                {
                    // Drops the last separator: ["A", "B"] builds "A;B;" and is stored as "A;B".
                    // An empty array stores "", which the getter reads back as [""].
                    val = val.Substring(0, val.Length - 1);
                }
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "CurrentUpdate_2", val, RegistryValueKind.String);
            }
        }

        public bool IsFirstRun
        {
            get
            {
                // Defaults to 1, so a machine without the value or the key counts as a first run. An
                // unparsable value leaves val at 0 after TryParse, which counts as not first.
                object retValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "FirstRun", 1) ?? 1;
                int val = 1;
                int.TryParse(retValue.ToString(), out val);
                // Any non-zero number counts, so a stored 2 also reads as a first run, while the
                // setter writes only 1 or 0.
                return val != 0;
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "FirstRun", value?1:0);
            }
        }

    }

    /// <summary>
    /// These are the codes stored in Frequency_2, from EveryDay 0 to Never 6. Reordering the
    /// members would change the meaning of values already saved.
    /// </summary>
    public enum CheckFrequency
    {
        EveryDay = 0,
        Every3Days,
        EveryWeek,
        Every2Weeks,
        EveryMonth,
        Every2Months,
        Never,
    }

    /// <summary>
    /// These are the codes stored in Critical_Update_2 and Recommended_Update_2: Auto 0, Choose 1,
    /// Never 2.
    /// </summary>
    public enum UpdateStrategy
    {
        Auto = 0,
        Choose,
        Never,
    }

    /// <summary>
    /// These are the codes stored in Day_2: Everyday 0, then Sunday 1 through Saturday 7.
    /// </summary>
    public enum UpdateFrequency
    {
        Everyday = 0,
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
    }

    public enum UpdateTimePoint
    {
        Zero = 0,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Eleven,
        Twelve,
        Thirteen,
        Fourteen,
        Fifteen,
        Sixteen,
        Seventeen,
        Eighteen,
        Nineteen,
        Twenty,
        TwentyOne,
        TwentyTwo,
        TwentyThree,
    }
}
