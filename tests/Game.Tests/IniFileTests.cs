/*
 * Feeds lines to IniFile directly through SetLines and steps through them with NextLine. For each
 * parsed line it checks the key, value, id and section type reported, and then checks that a
 * cipher line reads back as a plain key and value.
 */
using SyreVel;
using Xunit;

namespace Game.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void SectionsIdsAndCommentsAreParsed()
        {
            var ini = new IniFile();
            ini.SetLines(new[]
            {
                "[part = hero] # main section",
                "<state = idle>",
                "size.2,3 = 10 // trailing comment",
                "/* a block",
                "comment */ speed = 5",
            });

            Assert.True(ini.NextLine());
            Assert.Equal(IniFileValueType.MainSection, ini.ValueType);
            Assert.Equal("part", ini.Key);
            Assert.Equal("hero", ini.Value);

            Assert.True(ini.NextLine());
            Assert.Equal(IniFileValueType.SubSection, ini.ValueType);
            Assert.Equal("state", ini.Key);

            // A dotted key splits into Key and Id, and the trailing // comment is left out of
            // Value.
            Assert.True(ini.NextLine());
            Assert.Equal("size", ini.Key);
            Assert.Equal("2,3", ini.Id);
            Assert.Equal("10", ini.Value);

            Assert.True(ini.NextLine()); // the empty key before the comment is skipped
            Assert.Equal("speed", ini.Key);
            Assert.Equal("5", ini.Value);

            Assert.False(ini.NextLine());
            Assert.True(ini.EOF);
        }

        [Fact]
        public void EncryptedLinesAreDecryptedOnLoad()
        {
            StringCipher.SetPassword("test password");
            string line = "cash = 12345";
            string cipher = StringCipher.Encrypt(line);
            Assert.NotEqual(line, cipher);

            var ini = new IniFile();
            // A header line comes before the cipher text, and the test expects NextLine to return
            // the decrypted pair.
            ini.SetLines(new[] { "JnGeNc", cipher });
            Assert.True(ini.NextLine());
            Assert.Equal("cash", ini.Key);
            Assert.Equal("12345", ini.Value);
        }
    }
}
