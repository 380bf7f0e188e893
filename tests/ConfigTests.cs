/*
 * Checks Config against hand-made word blocks. LoadFromWords followed by the three packers must
 * give back words 0-19 (with 16 and 17 zeroed), 21-24 and 60-63, and Clone must give a copy whose
 * changes leave the original alone.
 */
using System.Linq;
using DeviceConfig;
using Xunit;

namespace ehPtSetting.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void PackersGiveBackTheWordsLoadFromWordsRead()
        {
            ushort[] words = Enumerable.Range(0, Config.BlockWordCount).Select(i => (ushort)(i * 7 + 1)).ToArray();
            words[8] = 0x8001;   // RateA's high word: a negative int
            words[9] = 0x86A0;
            words[62] = 0x3DCC;  // Scale 0.1f
            words[63] = 0xCCCD;
            Config config = new Config();

            config.LoadFromWords(words);

            // Words 8 and 9 form RateA, high word first: 0x8001 and 0x86A0 give 0x800186A0, a
            // negative int.
            Assert.Equal(unchecked((int)0x800186A0), config.GetRateA());
            Assert.Equal(words[18], config.GetLevelA());
            Assert.Equal(0.1f, config.GetScale());
            ushort[] expected = words.Take(20).ToArray();
            // ToWords gives 0 in words 16 and 17, whatever was loaded there.
            expected[16] = 0;
            expected[17] = 0;
            Assert.Equal(expected, config.ToWords());
            Assert.Equal(words.Skip(21).Take(4), config.ToExtraWords());
            Assert.Equal(words.Skip(60).Take(4), config.ToFloatWords());
        }

        [Fact]
        public void CloneChangesApartFromTheOriginal()
        {
            Config config = new Config();
            config.SetRateB(5);
            config.SetScale(2.5f);

            Config copy = (Config)config.Clone();
            copy.SetRateB(6);
            copy.SetScale(3f);

            Assert.Equal(5, config.GetRateB());
            Assert.Equal(2.5f, config.GetScale());
            Assert.Equal(6, copy.GetRateB());
        }
    }
}
