/*
 * Holds string settings by name in memory and persists them as an XML-serialized DataTable of name
 * and value rows. Load fills the dictionary from the file, and the indexer marks the data dirty
 * only when a value really changes. Save writes only when the data is dirty, first copying the
 * existing file to a backup. If the write fails, the data stays dirty and the plain .bak copy is
 * put back over the file. Every dictionary access locks on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Common
{
    public class ProfileFileCore
    {
        private bool _changed;
        private string _fileName;
        private Dictionary<string, string> _profileDic = new Dictionary<string, string>();
        private bool _saveAllLog;

        public ProfileFileCore(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// When true, each Save keeps its own backup named with a 14-digit local timestamp instead
        /// of overwriting a single .bak file.
        /// </summary>
        public bool SaveAllLog
        {
            get { return _saveAllLog; }
            set { _saveAllLog = value; }
        }

        public string this[string name]
        {
            // A missing name returns null rather than throwing.
            get
            {
                lock (_profileDic)
                {
                    if (_profileDic.ContainsKey(name))
                        return _profileDic[name];
                    return null;
                }
            }
            set
            {
                lock (_profileDic)
                {
                    // Assigning the value already stored leaves the dirty flag alone, so Save
                    // skips the disk.
                    if (_profileDic.ContainsKey(name))
                    {
                        if (_profileDic[name] != value)
                        {
                            _profileDic[name] = value;
                            _changed = true;
                        }
                    }
                    else
                    {
                        _profileDic[name] = value;
                        _changed = true;
                    }
                }
            }
        }

        public bool ContainsKey(string key)
        {
            lock (_profileDic)
            {
                return _profileDic.ContainsKey(key);
            }
        }

        /// <summary>
        /// Rows are read by position, the first column as name and the second as value. Add throws
        /// on a name already present, so Load is meant to run once, before any value is set. Loaded
        /// values do not mark the data dirty.
        /// </summary>
        public void Load()
        {
            if (File.Exists(_fileName))
            {
                using (DataTable table = new DataTable())
                {
                    table.ReadXml(_fileName);
                    lock (_profileDic)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            _profileDic.Add(row[0].ToString(), row[1].ToString());
                        }
                    }
                }
            }
        }

        public void Save()
        {
            if (_changed)
            {
                if (File.Exists(_fileName))
                {
                    if (_saveAllLog)
                    {
                        try
                        {
                            File.Copy(_fileName, _fileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak", true);
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteLog("Failed to create backup file, exception=" + ex.ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            File.Copy(_fileName, _fileName + ".bak", true);
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteLog("Failed to create backup file, exception=" + ex.ToString());
                        }
                    }
                }
                try
                {
                    using (DataTable table = new DataTable("Profiles"))
                    {
                        table.Columns.Add("name", typeof(string));
                        table.Columns.Add("value", typeof(string));
                        lock (_profileDic)
                        {
                            foreach (string key in _profileDic.Keys)
                            {
                                table.Rows.Add(key, _profileDic[key]);
                            }
                            // Cleared under the same lock as the snapshot, so any change made
                            // while the file is being written marks the data dirty again for the
                            // next Save.
                            _changed = false;
                        }
                        table.WriteXml(_fileName, XmlWriteMode.WriteSchema);
                    }
                }
                catch (Exception e)
                {
                    _changed = true;
                    Utility.WriteLog("Failed to save profile file, exception=" + e.ToString());
                    //覆盖旧的损坏的文件
                    if (File.Exists(_fileName + ".bak"))
                    {
                        try
                        {
                            File.Copy(_fileName + ".bak", _fileName, true);
                        }
                        catch (Exception ex)
                        {
                            Utility.WriteLog("Failed to resume backup file, exception=" + ex.ToString());
                        }
                    }
                }
            }
        }
    }
}
