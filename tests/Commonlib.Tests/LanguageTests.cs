/*
 * Tests the language pack lookup and the XML form of MessageArgs. The language tests change
 * process-wide statics, so they run in a collection with parallel runs turned off. Each one starts
 * by clearing CurrentLanPath so that its first lookup reloads. The expected texts come from the
 * en-US and zh-CN packs in the Language folder under the test's base directory.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using DragFileProcessHelper;
using Xunit;

namespace Commonlib.Tests
{
    /// <summary>
    /// UpdateTests joins this collection too, so no two classes that set static fields run at the
    /// same time.
    /// </summary>
    [CollectionDefinition("Statics", DisableParallelization = true)]
    public class StaticsCollection
    {
    }

    [Collection("Statics")]
    public class LanguageTests
    {
        /// <summary>
        /// Setting the name alone is not enough; clearing the path makes the next lookup reload.
        /// </summary>
        private static void SetLanguage(string name)
        {
            SystemInfoes.CurrentLanguageName = name;
            LanguageMethod.CurrentLanPath = "";
        }

        [Fact]
        public void TextsChangeLanguageOnlyWhenThePackPathIsCleared()
        {
            SetLanguage("en-US");
            Assert.Equal("Cancel", LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_CANAL"));
            Assert.EndsWith("en-US.ini", LanguageMethod.CurrentLanPath);

            // Only the name changes here; with the path still set, the cached English text comes
            // back.
            SystemInfoes.CurrentLanguageName = "zh-CN";
            Assert.Equal("Cancel", LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_CANAL"));

            LanguageMethod.CurrentLanPath = "";
            Assert.Equal("取消", LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_CANAL"));
            // The zh-CN text for this key is a format string whose {0} takes the percentage.
            Assert.Equal("已传输 42%", string.Format(LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_TOP"), 42));
        }

        [Fact]
        public void UnknownLanguageFallsBackToEnglishAndAMissingKeyIsEmpty()
        {
            SetLanguage("xx-XX");

            // No xx-XX.ini exists, so the choice falls back to en-US.
            Assert.Equal("en-US", SystemInfoes.GetCurrentLanguageForPic());
            Assert.Equal("Transfer failed", LANBETECMethod.GetLanguageText("FILE_TRANS_WIN_FAIL"));
            Assert.Equal("", LANBETECMethod.GetLanguageText("NO_SUCH_KEY"));
        }
    }

    public class MessageArgsTests
    {
        [Fact]
        public void AnE001MessageFromTheHostGivesCommandPathAndSize()
        {
            string path = "C:\\Users\\用户\\文件.zip";
            // Mirrors what the host sends for E001: arg2 holds the Base64 of the UTF-8 path, and
            // arg3 holds the size as text.
            MessageArgs sent = new MessageArgs { arg1 = "E001", arg2 = Convert.ToBase64String(Encoding.UTF8.GetBytes(path)), arg3 = "2048", type = 1 };
            StringWriter xml = new StringWriter();
            new XmlSerializer(typeof(MessageArgs)).Serialize(xml, sent);

            MessageArgs got = XmlHelper.Deserialze<MessageArgs>(xml.ToString());

            Assert.Equal("E001", got.arg1);
            Assert.Equal(path, Encoding.UTF8.GetString(Convert.FromBase64String(got.arg2)));
            Assert.Equal(2048L, long.Parse(got.arg3));
            Assert.Equal(1, got.type);
        }
    }
}
