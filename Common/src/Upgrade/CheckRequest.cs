/*
 * Carries a client ID for an upgrade check and converts it to and from a small XML document: a
 * Check element with ID and Secure children. Secure is computed from the ID alone by applying
 * Utility.DesEncrypt twice. The parsing constructor can therefore recompute it and throw for any
 * request whose Secure text differs. ToString produces exactly the form the string constructor
 * reads back.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

namespace Common.Upgrade
{
    /// <summary>
    /// 表示一个检查请求。
    /// </summary>
    public class CheckRequest
    {
        #region 字段

        /// <summary>
        /// 客户端ID。
        /// </summary>
        private int _id;
        
        #endregion

        #region 构造函数

        /// <summary>
        /// 使用客户端ID初始化 <see cref="CheckRequest"/> 的新实例。
        /// </summary>
        /// <param name="id">客户端ID。</param>
        public CheckRequest(int id)
        {
            _id = id;
        }

        /// <summary>
        /// 使用XML形式的请求信息初始化 <see cref="CheckRequest"/> 的新实例。
        /// </summary>
        /// <param name="xml">包含请求内容的XML。</param>
        public CheckRequest(string xml)
        {
            // The string is parsed as an element fragment, so no XML declaration is needed.
            // XmlResolver is set to null so that external references are not resolved.
            using (XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Element, null))
            {
                int id = -1;
                string secure = null;
                reader.XmlResolver = null;
                // Whitespace nodes are dropped, so the Read after an ID or Secure start tag lands
                // on the text node, even with the indented output of ToString.
                reader.WhitespaceHandling = WhitespaceHandling.None;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "ID")
                        {
                            if (reader.Read() && reader.NodeType == XmlNodeType.Text)
                            {
                                // A missing or non-integer ID leaves -1, which is still checked
                                // against Secure below. If ID or Secure appears more than once,
                                // the last occurrence wins.
                                if (!int.TryParse(reader.Value, out id))
                                {
                                    id = -1;
                                }
                            }
                        }
                        else if (reader.Name == "Secure" && reader.Read() && reader.NodeType == XmlNodeType.Text)
                        {
                            secure = reader.Value;
                        }
                    }
                }//while (reader.Read())

                // Recomputes Secure from the parsed ID. For example,
                // "<Check><ID>5</ID><Secure>s</Secure></Check>" passes only if s equals
                // DesEncrypt("5", DesEncrypt("5")); otherwise the constructor throws.
                if (Utility.DesEncrypt(id.ToString(), Utility.DesEncrypt(id.ToString())) == secure)
                {
                    _id = id;
                }
                else
                {
                    throw new Exception("Invalid secure information.");
                }

            }//using
        }

        #endregion

        #region 属性

        /// <summary>
        /// 获取客户端ID。
        /// </summary>
        public int ID
        {
            get{ return _id; }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 重写父类<see cref="System.Object"/>的方法，以XML形式返回此对象的请求信息。
        /// </summary>
        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The XML is written as UTF-16 into memory and decoded with the same encoding, so
                // the returned string can go straight into the parsing constructor.
                using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.Unicode))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartElement("Check");

                    // 客户端ID。
                    writer.WriteStartElement("ID");
                    writer.WriteValue(_id);
                    writer.WriteEndElement();

                    // 密文。
                    writer.WriteStartElement("Secure");
                    writer.WriteValue(Utility.DesEncrypt(ID.ToString(), Utility.DesEncrypt(ID.ToString())));
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    // Flush pushes the writer's buffered output into the stream before ToArray
                    // copies its bytes.
                    writer.Flush();
                    stream.Flush();
                    return Utility.Bytes2String(stream.ToArray(), Encoding.Unicode);
                }//using
            }//using
        }

        #endregion
        
    }//class CheckRequest
}
