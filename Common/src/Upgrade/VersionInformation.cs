/*
 * Holds one release's description (an id, a version string, a date, the packages to download and
 * the install actions in order) and round-trips it through an XML file. WriteToFile emits a
 * VersionInformation root with ID, Version and Date attributes, followed by one Package element
 * per package and then one Action element per action, in list order. FromFile reads that shape
 * back and collects the elements in the order it meets them. FromFile logs every failure through
 * Utility.WriteLog and returns null, so callers get either a complete object or nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Common.Upgrade
{
    /// <summary>
    /// 表示一个版本的信息：要下载的包和安装动作。以XML文件保存。
    /// </summary>
    public class VersionInformation
    {
        #region 数据结构

        /// <summary>
        /// Written by name with ToString and read back with Enum.Parse, so renaming a member makes
        /// files that use the old name fail to load.
        /// </summary>
        public enum ActionType
        {
            Copy,
            Delete,
            Execute
        }

        public class Package
        {
            public string Name;
            public string Hash;
            /// <summary>
            /// Written and read through XmlConvert as a 64-bit integer, and a missing or
            /// non-numeric Size attribute makes FromFile return null.
            /// </summary>
            public long Size;
        }

        public class Action
        {
            public ActionType Type;
            public string Para;
        }

        #endregion

        #region 字段

        public int ID;
        public string Version;
        public DateTime Date;
        /// <summary>
        /// Both lists start empty, so FromFile only appends to them, and their order is the order
        /// in which the elements are written and read.
        /// </summary>
        public List<Package> Packages = new List<Package>();
        public List<Action> Actions = new List<Action>();

        #endregion

        #region 方法

        /// <summary>
        /// 从XML文件读取版本信息。文件不存在或无法解析时返回 <b>null</b> 。
        /// </summary>
        public static VersionInformation FromFile(string path)
        {
            try
            {
                VersionInformation info = new VersionInformation();
                using (XmlTextReader reader = new XmlTextReader(path))
                {
                    // With no resolver the reader cannot fetch any external DTD or entity that the
                    // file names.
                    reader.XmlResolver = null;
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    // MoveToContent skips the declaration, comments and whitespace, so the name
                    // test and the attribute reads below apply to the root element.
                    reader.MoveToContent();
                    if (reader.Name != "VersionInformation")
                    {
                        return null;
                    }
                    // XmlConvert parses with invariant rules, and a missing or malformed ID throws
                    // into the catch below.
                    info.ID = XmlConvert.ToInt32(reader.GetAttribute("ID"));
                    info.Version = reader.GetAttribute("Version");
                    info.Date = XmlConvert.ToDateTime(reader.GetAttribute("Date"), XmlDateTimeSerializationMode.RoundtripKind);
                    // Read visits every later node in document order, so Package and Action
                    // elements are picked up at any depth and all other elements are skipped.
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }
                        if (reader.Name == "Package")
                        {
                            Package pack = new Package();
                            pack.Name = reader.GetAttribute("Name");
                            pack.Hash = reader.GetAttribute("Hash");
                            pack.Size = XmlConvert.ToInt64(reader.GetAttribute("Size"));
                            info.Packages.Add(pack);
                        }
                        else if (reader.Name == "Action")
                        {
                            Action act = new Action();
                            // Enum.Parse is case-sensitive here, and an unknown or missing Type
                            // throws, so a single bad action makes the whole file load as null
                            // instead of giving a partial result.
                            act.Type = (ActionType)Enum.Parse(typeof(ActionType), reader.GetAttribute("Type"));
                            act.Para = reader.GetAttribute("Para");
                            info.Actions.Add(act);
                        }
                    }
                }
                return info;
            }
            catch (Exception ex)
            {
                // WriteLog catches its own errors, so this handler always ends by returning null.
                Utility.WriteLog("Failed to read version information " + path + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 将版本信息写入XML文件。
        /// </summary>
        public void WriteToFile(string path)
        {
            // The file is created or overwritten, and the using block disposes the writer, which
            // flushes everything to disk.
            using (XmlTextWriter writer = new XmlTextWriter(path, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartElement("VersionInformation");
                writer.WriteAttributeString("ID", XmlConvert.ToString(ID));
                writer.WriteAttributeString("Version", Version);
                // Round-trip kind keeps the DateTime's Kind in the text, so FromFile restores the
                // same value with the same Kind.
                writer.WriteAttributeString("Date", XmlConvert.ToString(Date, XmlDateTimeSerializationMode.RoundtripKind));
                foreach (Package pack in Packages)
                {
                    writer.WriteStartElement("Package");
                    writer.WriteAttributeString("Name", pack.Name);
                    writer.WriteAttributeString("Hash", pack.Hash);
                    writer.WriteAttributeString("Size", XmlConvert.ToString(pack.Size));
                    writer.WriteEndElement();
                }
                foreach (Action act in Actions)
                {
                    writer.WriteStartElement("Action");
                    writer.WriteAttributeString("Type", act.Type.ToString());
                    writer.WriteAttributeString("Para", act.Para);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
