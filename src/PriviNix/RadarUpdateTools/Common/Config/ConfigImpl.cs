/*
 * Loads flat key/value settings from an XML file into a static dictionary and hands them out by
 * key. loadConfig has to run before reads return anything; until then, and after a failed load,
 * every key reads as empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using log4net;
using RadarUpdateTools;

namespace PriviNix.RadarUpdateTools.Common.Config
{
    /// <summary>
    /// Settings read from the XML file at Global.XmlPath: one element per key, its text the value.
    /// </summary>
    public static class ConfigImpl
    {
        private static readonly ILog c_ilgLog = LogManager.GetLogger(typeof(ConfigImpl));
        private static Dictionary<string, string> properties = new Dictionary<string, string>();

        // 读取配置文件，重新加载时替换原有的配置
        public static void loadConfig()
        {
            Dictionary<string, string> loaded = new Dictionary<string, string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Global.XmlPath);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        // Only direct element children of the root count, and their values are
                        // trimmed. When a name repeats, the last value wins.
                        loaded[node.Name] = node.InnerText.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                c_ilgLog.Error("读取配置文件失败" + ex.Message);
            }
            // This is assigned even after an exception, so a failed load clears the earlier
            // settings rather than keeping them.
            properties = loaded;
        }

        // 没有该配置时返回空字符串
        public static string getConfigProperties(string key)
        {
            string value;
            // A null key makes TryGetValue throw ArgumentNullException.
            return properties.TryGetValue(key, out value) ? value : "";
        }
    }
}
