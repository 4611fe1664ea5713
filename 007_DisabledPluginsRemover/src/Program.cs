/*
 * Deletes every child of the root's DisabledPlugins element whose text contains "ASL" from a
 * per-user plugin configuration XML file, then saves the file in place. A missing file or element
 * means nothing is written, and any load, cast or save exception is swallowed.
 */
using System;
using System.IO;
using System.Xml;

namespace DisabledPluginsRemover
{
    class Program
    {
        static void Main(string[] args)
        {
            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var strPathToTELRAVIOConfigurationXML = @"\Laerdal Simulation\Other files\Profiles\TELRAVIOPluginConfiguration.xml";
            // The relative part starts with a backslash, so plain concatenation yields a path
            // under the profile folder.
            var strFullPath = basePath + strPathToTELRAVIOConfigurationXML;
            if (File.Exists(strFullPath))
            {
                var xmlDoc = new XmlDocument();
                // Load the XML file in XmlDocument.
                try
                {
                    xmlDoc.Load(strFullPath);

                    // A bare name matches only direct children of the root element.
                    var disabledPluginsNode = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("DisabledPlugins");

                    if (disabledPluginsNode != null)
                    {
                        // ChildNodes is a live list, so the loop walks it from the end; a removal
                        // then never shifts an index still to be visited.
                        var pluginNodes = disabledPluginsNode.ChildNodes;

                        // Handle node here.
                        for (int i = pluginNodes.Count - 1; i >= 0; i--)
                        {
                            var strCurrentKey = pluginNodes[i].InnerText;
                            // The match is case-sensitive and can occur anywhere in the text.
                            if (strCurrentKey.Contains("ASL"))
                            {
                                pluginNodes[i].ParentNode.RemoveChild(pluginNodes[i]);

                            }
                        }
                        // The file is rewritten whenever the element exists, even if no child was
                        // removed.
                        xmlDoc.Save(strFullPath);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
