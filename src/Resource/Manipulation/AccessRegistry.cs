/*
 * Wraps Microsoft.Win32 registry reads, writes, deletes and existence checks so that every failure
 * is logged through Global.Logger and turned into a null or false result instead of an exception.
 * The remaining methods keep the LiveUpdate settings under HKLM SOFTWARE\BRIVERIA\LiveUpdate:
 * update type, a check flag, and the year, month and day of the last update.
 * IsUpdateTypeAndLastUpdateTimeExit creates the key path and seeds any missing values.
 * ReadTypeAndLastUpdateTime copies the values into Global.Global fields, and SaveLastUpdateTime
 * writes the three date fields back. SaveLastUpdateTime uses WriteRegistry, which only opens
 * existing keys, so the key must already exist, for example from the seeding method.
 */
using System;
using Microsoft.Win32;

namespace LiveUpdate.Resource.Manipulation
{
    public class AccessRegistry
    {
        /// <summary>
        /// Returns the value's string form, or null when the subkey is missing or anything throws.
        /// A missing value name also gives null: GetValue returns null, ToString throws, and the
        /// catch logs the message. A DWord of 5 comes back as "5".
        /// </summary>
        public string ReadRegistry(RegistryKey key, string subKey, string name)
        {
            try
            {
                string value = string.Empty;
                RegistryKey regkey = key.OpenSubKey(subKey);

                if (regkey != null)
                {
                    value = regkey.GetValue(name).ToString();
                    regkey.Close();
                    regkey = null;
                }
                else
                {
                    // Thrown only to reach the shared catch, which logs the message and returns
                    // null like every other failure.
                    throw new Exception("ReadRegistry: Can't find the specified registry keys");
                }
                return value;
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Opens the subkey writable but never creates it, so a missing key path yields false;
        /// CreateAndWriteRegistry is the variant that creates the path.
        /// </summary>
        public bool WriteRegistry(RegistryKey key, string subKey, string name, object Value, RegistryValueKind RegValueKind)
        {
            try
            {
                RegistryKey regkey = key.OpenSubKey(subKey, true);
                if (regkey != null)
                {
                    regkey.SetValue(name, Value, RegValueKind);
                    regkey.Close();
                }
                else
                {
                    throw new Exception("WriteRegistry: Can't find the specified registry keys");
                }
                return true;
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// CreateSubKey opens the key if it exists and creates every missing level otherwise, so
        /// this only fails on errors such as denied access, which throw into the catch.
        /// </summary>
        public bool CreateAndWriteRegistry(RegistryKey key, string subKey, string name, object Value, RegistryValueKind RegValueKind)
        {
            try
            {
                RegistryKey regkey = key.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (regkey != null)
                {
                    regkey.SetValue(name, Value, RegValueKind);
                    regkey.Close();
                }
                else
                {
                    throw new Exception("CreateAndWriteRegistry: Can't find the specified registry keys");
                }
                return true;
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// DeleteValue is called with throwOnMissingValue true, so deleting a value that does not
        /// exist throws, is logged, and returns false.
        /// </summary>
        public bool DeleteRegistry(RegistryKey key, string subKey, string name)
        {
            try
            {
                RegistryKey regkey = key.OpenSubKey(subKey, true);
                if (regkey != null)
                {
                    regkey.DeleteValue(name, true);
                    regkey.Close();
                }
                else
                {
                    throw new Exception("DeleteRegistry: Can't find the specified registry keys");
                }
                return true;
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Matches value names without regard to case by lowering both sides, so "updatetype" finds
        /// "UpdateType". A missing subkey also returns false, but it is logged first, so callers
        /// cannot tell it apart from a missing value.
        /// </summary>
        public bool IsRegeditKeyValueExit(RegistryKey key, string subKey, string name)
        {
            try
            {
                RegistryKey regkey = key.OpenSubKey(subKey);
                if (regkey != null)
                {
                    string[] strNames = regkey.GetValueNames();
                    foreach (string keyName in strNames)
                    {
                        if (keyName.ToLower().Equals(name.ToLower()))
                        {
                            regkey.Close();
                            return true;
                        }
                    }
                    regkey.Close();
                    return false;
                }
                else
                {
                    throw new Exception("IsRegeditKeyValueExit: Can't find the specified registry keys");
                }
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Here name is a child key of subKey rather than a value name; the match ignores case in
        /// the same way as the value check above.
        /// </summary>
        public bool IsRegeditSubKeyExit(RegistryKey key, string subKey, string name)
        {
            try
            {
                RegistryKey regkey = key.OpenSubKey(subKey);
                if (regkey != null)
                {
                    string[] subkeyNames = regkey.GetSubKeyNames();
                    foreach (string keyName in subkeyNames)
                    {
                        if (keyName.ToLower().Equals(name.ToLower()))
                        {
                            regkey.Close();
                            return true;
                        }
                    }
                    regkey.Close();
                    return false;
                }
                else
                {
                    throw new Exception("IsRegeditSubKeyExit: Can't find the specified registry keys");
                }
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Each of the three writes is tried even when an earlier one fails; failures are only
        /// logged, and the caller gets no result.
        /// </summary>
        public void SaveLastUpdateTime()
        {
            bool value = WriteRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateYear", Global.Global.LastUpdateYear, RegistryValueKind.DWord);
            if (value == false)
            {
                Global.Logger.WriteLog("Save registry LastUpdateYear unsuccessfully");
            }

            value = WriteRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateMonth", Global.Global.LastUpdateMonth, RegistryValueKind.DWord);
            if (value == false)
            {
                Global.Logger.WriteLog("Save registry LastUpdateMonth unsuccessfully");
            }

            value = WriteRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateDay", Global.Global.LastUpdateDay, RegistryValueKind.DWord);
            if (value == false)
            {
                Global.Logger.WriteLog("Save registry LastUpdateDay unsuccessfully");
            }
        }

        /// <summary>
        /// Each value that cannot be read falls back to a default, so with nothing stored the
        /// globals become UpdateType 1, NeedCheckUpdate 1 and a last update date of 1900-01-01. A
        /// stored string that is not an integer makes Convert.ToInt32 throw out of this method,
        /// because only ReadRegistry catches.
        /// </summary>
        public void ReadTypeAndLastUpdateTime()
        {
            string value = string.Empty;

            value = ReadRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "UpdateType");
            if (value == null)
            {
                Global.Global.UpdateType = 1;
            }
            else
            {
                Global.Global.UpdateType = Convert.ToInt32(value);
            }

            value = ReadRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "NeedCheckUpdate");
            if (value == null)
            {
                Global.Global.NeedCheckUpdate = 1;
            }
            else
            {
                Global.Global.NeedCheckUpdate = Convert.ToInt32(value);
            }

            value = ReadRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateYear");
            if (value == null)
            {
                Global.Global.LastUpdateYear = 1900;
            }
            else
            {
                Global.Global.LastUpdateYear = Convert.ToInt32(value);
            }

            value = ReadRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateMonth");
            if (value == null)
            {
                Global.Global.LastUpdateMonth = 1;
            }
            else
            {
                Global.Global.LastUpdateMonth = Convert.ToInt32(value);
            }

            value = ReadRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateDay");
            if (value == null)
            {
                Global.Global.LastUpdateDay = 1;
            }
            else
            {
                Global.Global.LastUpdateDay = Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// Makes sure SOFTWARE\BRIVERIA and then its LiveUpdate child exist, creating each missing
        /// level in turn. Unlike the public methods, an exception here returns false without being
        /// logged.
        /// </summary>
        private bool IsSubKeyBRIVERIAAndLiveUpdateExit()
        {
            try
            {
                bool bFlag = IsRegeditSubKeyExit(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE", "BRIVERIA");
                if (!bFlag)
                {
                    // Creating keys under HKLM\SOFTWARE needs write access there; a denial throws
                    // and reaches the catch, which returns false.
                    RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\BRIVERIA");
                    if (subkey == null)
                    {
                        return false;
                    }
                    subkey.Close();
                }

                bFlag = IsRegeditSubKeyExit(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA", "LiveUpdate");
                if (!bFlag)
                {
                    RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\BRIVERIA\\LiveUpdate");
                    if (subkey == null)
                    {
                        return false;
                    }
                    subkey.Close();
                }
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Seeds each missing value with the same default that ReadTypeAndLastUpdateTime falls back
        /// to and leaves values that already exist untouched. It returns false at the first failed
        /// step, so values later in the sequence stay unseeded.
        /// </summary>
        public bool IsUpdateTypeAndLastUpdateTimeExit()
        {
            bool bFlag = IsSubKeyBRIVERIAAndLiveUpdateExit();
            if (!bFlag)
            {
                return false;
            }

            bFlag = IsRegeditKeyValueExit(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "UpdateType");
            if (!bFlag)
            {
                // WriteRegistry is enough here because the helper above has just ensured that the
                // key exists.
                bFlag = WriteRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "UpdateType", 1, RegistryValueKind.DWord);
                if (!bFlag)
                {
                    return false;
                }
            }

            bFlag = IsRegeditKeyValueExit(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "NeedCheckUpdate");
            if (!bFlag)
            {
                bFlag = WriteRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "NeedCheckUpdate", 1, RegistryValueKind.DWord);
                if (!bFlag)
                {
                    return false;
                }
            }

            bFlag = IsRegeditKeyValueExit(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateYear");
            if (!bFlag)
            {
                bFlag = WriteRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateYear", 1900, RegistryValueKind.DWord);
                if (!bFlag)
                {
                    return false;
                }
            }

            bFlag = IsRegeditKeyValueExit(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateMonth");
            if (!bFlag)
            {
                bFlag = WriteRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateMonth", 1, RegistryValueKind.DWord);
                if (!bFlag)
                {
                    return false;
                }
            }

            bFlag = IsRegeditKeyValueExit(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateDay");
            if (!bFlag)
            {
                bFlag = WriteRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "LastUpdateDay", 1, RegistryValueKind.DWord);
                if (!bFlag)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
