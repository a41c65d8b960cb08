/*
 * Checks that the language list read from a Language.xml keeps only cultures whose resource file
 * exists beside it, and swaps a missing flag image for a fallback. It builds a throwaway site
 * folder on disk for the test.
 */
using System.IO;
using System.Linq;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Job 24: the portal's languages, from its Language.xml and the files beside it.</summary>
    public class LanguageTests
    {
        [Fact]
        public void LanguagesNeedTheirResourceAndFallBackToTheEmptyFlag()
        {
            // A random folder name keeps repeated or parallel runs from sharing files.
            string site = Path.Combine(Path.GetTempPath(), "portal-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(site, "App_GlobalResources"));
            Directory.CreateDirectory(Path.Combine(site, "Images"));
            File.WriteAllText(Path.Combine(site, "App_GlobalResources", "Resource.pt-PT.resx"), "");
            File.WriteAllText(Path.Combine(site, "App_GlobalResources", "Resource.en-GB.resx"), "");
            File.WriteAllText(Path.Combine(site, "Images", "pt.png"), "");
            // The three cultures differ on purpose: pt-PT has both its resx and its flag, en-GB
            // has its resx but no uk.png, and es-ES has neither file.
            File.WriteAllText(Path.Combine(site, "Language.xml"), @"<Cultures>
                <Culture><Code>pt-PT</Code><Description>Português</Description><Flag>pt.png</Flag><ResourceFileName>Resource.pt-PT</ResourceFileName></Culture>
                <Culture><Code>en-GB</Code><Description>English</Description><Flag>uk.png</Flag><ResourceFileName>Resource.en-GB</ResourceFileName></Culture>
                <Culture><Code>es-ES</Code><Description>Español</Description><Flag>es.png</Flag><ResourceFileName>Resource.es-ES</ResourceFileName></Culture></Cultures>");

            var languages = GetLanguageInfo.GetLanguageList(Path.Combine(site, "Language.xml"), "empty.png");
            // The folder is deleted before the asserts, so it is gone even when an assert then
            // fails.
            Directory.Delete(site, true);

            // es-ES is absent from the expected list, en-GB gets the fallback flag, and both
            // images carry the ../Images/ prefix.
            Assert.Equal(new[] { "pt-PT:../Images/pt.png", "en-GB:../Images/empty.png" }, languages.Select(l => l.Value + ":" + l.ImgURL));
            Assert.Equal(("Português", "Resource.pt-PT"), (languages[0].Text, languages[0].Resource));
        }
    }
}
