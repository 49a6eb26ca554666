/*
 * Checks that the EthernetCfgForm dialog shows the texts of the language file beside the test
 * assembly. It does this by looking for each shown text as a whole "id=text" line of that file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PLCWinForm.Base;
using PLCWinForm.EtherNet_LX6.EthernetCfg;
using Xunit;

namespace PLCWinForm.Tests
{
    public class LanguangeTests
    {
        [Fact]
        public void LinkDialogShowsTheTextsOfTheLanguageFile()
        {
            // CodeBase is a URI, so its LocalPath is used. ReadAllLines throws if the file is not
            // under Base/Language there.
            string dir = Path.GetDirectoryName(new Uri(typeof(Languange).Assembly.CodeBase).LocalPath);
            string[] lines = File.ReadAllLines(Path.Combine(dir, "Base", "Language", "PLCWinForm.ini"));
            using (var form = new EthernetCfgForm())
            {
                ComboBox protocols = Modal.Find<ComboBox>(form, "_cmbProtocolType");
                Assert.Contains("STR_36048=" + Modal.Find<Label>(form, "_sttProtocolType").Text, lines);
                Assert.Contains("STR_36040=" + Modal.Find<Button>(form, "_butOK").Text, lines);
                // The protocol entries are checked by position, so reordering that list changes
                // which ids must match.
                Assert.Contains("STR_36046=" + protocols.Items[0], lines);
                Assert.Contains("STR_36086=" + protocols.Items[2], lines);
            }
        }
    }
}
