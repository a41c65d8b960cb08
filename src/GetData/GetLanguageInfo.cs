/*
 * Reads the culture list in the XML file at filePath and returns one LanguageBean per Culture
 * entry that has a non-empty Flag and an existing .resx resource file. The resource and flag-image
 * paths are built by replacing "Language.xml" in filePath. A missing flag image falls back to
 * emptyFileName. Every Culture must have Flag, ResourceFileName, Description and Code elements,
 * because reading Value on a missing element throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using CalreRio.Portals.Data.DataTypes;

namespace CalreRio.Portals.Data.GetData
{
    public class GetLanguageInfo
    {
        #region "GetLanguageList"

        public static List<LanguageBean> GetLanguageList(string filePath, string emptyFileName)
        {
            var list = new List<LanguageBean>();
            XDocument cultures;
            // Setting XmlResolver to null stops the reader from fetching external DTDs or entities
            // while the document loads.
            using (var reader = new XmlTextReader(filePath) { XmlResolver = null })
                cultures = XDocument.Load(reader);
            var mincultures = cultures.Descendants("Culture");
            foreach (var item in mincultures)
            {
                var languageFlag = item.Element("Flag").Value;
                var languageResource = item.Element("ResourceFileName").Value;
                // Each occurrence of "Language.xml" is replaced, so "C:\site\Language.xml" with
                // resource "Strings.pt" is checked as
                // "C:\site\App_GlobalResources\Strings.pt.resx".
                var checkResourceExists = File.Exists(filePath.Replace("Language.xml", string.Format("App_GlobalResources\\{0}.resx", languageResource)));
                var checkFlagExists = File.Exists(filePath.Replace("Language.xml", string.Format("Images\\{0}", languageFlag)));

                if (!string.IsNullOrEmpty(languageFlag) && checkResourceExists)
                {
                    // A missing flag image does not skip the language; only the resource check and
                    // the Flag text decide that.
                    list.Add(new LanguageBean
                    {
                        ImgURL = checkFlagExists ? String.Format("../Images/{0}", languageFlag) : String.Format("../Images/{0}", emptyFileName),
                        Text = item.Element("Description").Value,
                        Value = item.Element("Code").Value,
                        Resource = item.Element("ResourceFileName").Value
                    });
                }
            }

            return list;
        }

        #endregion
    }
}
