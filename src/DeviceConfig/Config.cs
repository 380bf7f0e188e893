/*
 * Holds one device configuration as a set of integer fields plus one float, and converts it to and
 * from arrays of 16-bit words. LoadFromWords fills every field from a single word array at fixed
 * offsets, joining some pairs of words high-first into 32-bit values and reading one pair as a
 * float. Writing back is split across three methods: ToWords emits the leading block, ToExtraWords
 * four of the level fields, and ToFloatWords the last threshold followed by the float's bits.
 * Static string arrays, fetched from a string table when the type initializes, supply display
 * names, and further static values hold fixed counts, offsets and defaults.
 */
using System;
using System.Text;

namespace DeviceConfig
{
    /// <summary>
    /// No constructor is declared, so a new instance starts with every field at zero until
    /// LoadFromWords or the setters fill it.
    /// </summary>
    class Config : ICloneable
    {
        /// <summary>
        /// TypeCodeA and TypeCodeB hold the same value, and nothing in this class reads either of
        /// them.
        /// </summary>
        public static readonly ushort TypeCodeA = 10;
        public static readonly int TextLength = 64;
        /// <summary>
        /// The Get/Set pairs below store and return values exactly as given, with no range check.
        /// Only the fields that are written out as two words keep more than their low 16 bits.
        /// </summary>
        public int GetMode() { return this.mode; }
        public void SetMode(int o) { this.mode = o; }
        private int mode;
        public static readonly ushort TypeCodeB = 10;
        public static readonly ushort ParamCount = 20;
        public static readonly ushort MaxIndexA = 31;
        public int GetFlags() { return this.flags; }
        public void SetFlags(int o) { this.flags = o; }
        private int flags;
        /// <summary>
        /// Parity is a property rather than a Get/Set pair, but it stores and returns its value in
        /// the same plain way.
        /// </summary>
        public int Parity { get { return this.parity; } set { this.parity = value; } }
        private int parity;
        public int GetPitchA() { return this.pitchA; }
        public void SetPitchA(int o) { this.pitchA = o; }
        private int pitchA;
        public int GetPitchB() { return this.pitchB; }
        public void SetPitchB(int o) { this.pitchB = o; }
        private int pitchB;
        public int GetGainA() { return this.gainA; }
        public void SetGainA(int o) { this.gainA = o; }
        private int gainA;
        public int GetGainB() { return this.gainB; }
        public void SetGainB(int o) { this.gainB = o; }
        private int gainB;
        public int GetOffsetA() { return this.offsetA; }
        public void SetOffsetA(int o) { this.offsetA = o; }
        private int offsetA;
        /// <summary>
        /// The four rate fields are each loaded from two consecutive words, with the high word
        /// first, so they can hold full 32-bit values.
        /// </summary>
        public int GetRateA() { return this.rateA; }
        public void SetRateA(int o) { this.rateA = o; }
        private int rateA;
        public int GetRateB() { return this.rateB; }
        public void SetRateB(int o) { this.rateB = o; }
        private int rateB;
        public int GetRateC() { return this.rateC; }
        public void SetRateC(int o) { this.rateC = o; }
        private int rateC;
        public int GetRateD() { return this.rateD; }
        public void SetRateD(int o) { this.rateD = o; }
        private int rateD;
        public int GetLevelA() { return this.levelA; }
        public void SetLevelA(int o) { this.levelA = o; }
        private int levelA;
        public int GetLevelB() { return this.levelB; }
        public void SetLevelB(int o) { this.levelB = o; }
        private int levelB;
        public int GetLevelC() { return this.levelC; }
        public void SetLevelC(int o) { this.levelC = o; }
        private int levelC;
        public int GetLevelD() { return this.levelD; }
        public void SetLevelD(int o) { this.levelD = o; }
        private int levelD;
        public int GetLevelE() { return this.levelE; }
        public void SetLevelE(int o) { this.levelE = o; }
        private int levelE;
        public int GetLevelF() { return this.levelF; }
        public void SetLevelF(int o) { this.levelF = o; }
        private int levelF;
        public int GetLevelG() { return this.levelG; }
        public void SetLevelG(int o) { this.levelG = o; }
        private int levelG;
        public int GetThresholdA() { return this.thresholdA; }
        public void SetThresholdA(int o) { this.thresholdA = o; }
        private int thresholdA;
        public int GetThresholdB() { return this.thresholdB; }
        public void SetThresholdB(int o) { this.thresholdB = o; }
        private int thresholdB;
        public int GetThresholdC() { return this.thresholdC; }
        public void SetThresholdC(int o) { this.thresholdC = o; }
        private int thresholdC;
        public int GetThresholdD() { return this.thresholdD; }
        public void SetThresholdD(int o) { this.thresholdD = o; }
        private int thresholdD;
        public int GetThresholdE() { return this.thresholdE; }
        public void SetThresholdE(int o) { this.thresholdE = o; }
        private int thresholdE;
        public int GetThresholdF() { return this.thresholdF; }
        public void SetThresholdF(int o) { this.thresholdF = o; }
        private int thresholdF;
        /// <summary>
        /// The scale field is the only non-integer state, and it travels as the raw bits of a
        /// 32-bit float.
        /// </summary>
        public float GetScale() { return this.scale; }
        public void SetScale(float o) { this.scale = o; }
        private float scale;

        /// <summary>
        /// ShortCount and FloatWordCount set the lengths of the arrays returned by ToExtraWords and
        /// ToFloatWords. BlockWordCount is not read anywhere in this class.
        /// </summary>
        public static readonly ushort ShortCount = 4;
        public static readonly ushort BlockWordCount = 70;
        public static readonly ushort FloatWordCount = 4;
        /// <summary>
        /// LoadFromWords and the writers use literal offsets and never read these index values.
        /// </summary>
        public static readonly ushort IndexA = 35;
        public static readonly ushort IndexB = 46;
        public static readonly ushort IndexC = 48;
        public static readonly ushort IndexD = 50;
        public static readonly ushort IndexE = 60;
        public static readonly ushort IndexF = 62;
        public static readonly ushort IndexG = 64;
        public static readonly ushort IndexH = 66;
        public static readonly ushort IndexI = 68;

        /// <summary>
        /// 拷贝整个对象
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone makes a shallow copy. Every instance field is an int or a float, so
            // the copy shares no mutable state with the original. The static name arrays belong to
            // the type and are not part of the copy.
            return this.MemberwiseClone();
        }
        /// <summary>
        /// The highest index read is 63, so the input needs at least 64 words. A shorter array
        /// throws IndexOutOfRangeException, and a null array throws NullReferenceException. Words
        /// 16, 17, 20 and 28 through 51 are skipped. Each single word widens to an int between 0
        /// and 65535.
        /// </summary>
        public void LoadFromWords(ushort[] o)
        {
            this.SetMode(o[0]);
            this.SetFlags(o[1]);
            this.Parity = o[2];
            this.SetPitchA(o[3]);
            this.SetPitchB(o[4]);
            this.SetGainA(o[5]);
            this.SetGainB(o[6]);
            this.SetOffsetA(o[7]);
            // Shift binds tighter than OR, so the first word becomes the high half. For example,
            // 0x0001 and 0x86A0 give 0x000186A0, which is 100000. A high word with its top bit set
            // gives a negative int; 0xFFFF and 0xFFFF give -1.
            this.SetRateA(o[8] << 16 | o[9]);
            this.SetRateB(o[10] << 16 | o[11]);
            this.SetRateC(o[12] << 16 | o[13]);
            this.SetRateD(o[14] << 16 | o[15]);

            this.SetLevelA(o[18]);
            this.SetLevelB(o[19]);

            this.SetLevelC(o[21]);
            this.SetLevelD(o[22]);
            this.SetLevelE(o[23]);
            this.SetLevelF(o[24]);
            this.SetLevelG(o[25]);
            this.SetThresholdA(o[26] << 16 | o[27]);

            this.SetThresholdB(o[52] << 16 | o[53]);
            this.SetThresholdC(o[54] << 16 | o[55]);

            this.SetThresholdD(o[56] << 16 | o[57]);
            this.SetThresholdE(o[58] << 16 | o[59]);

            this.SetThresholdF(o[60] << 16 | o[61]);

            // The joined pair is turned into bytes and then read back as a float. Both
            // BitConverter calls use the machine's byte order, so the 32 bits carry over
            // unchanged. For example, 0x3F80 and 0x0000 give 0x3F800000, which is 1.0f.
            this.SetScale(BitConverter.ToSingle(BitConverter.GetBytes(o[62] << 16 | o[63]), 0));


        }
        /// <summary>
        /// Returns ParamCount (20) words that mirror input positions 0 to 15, 18 and 19, leaving 16
        /// and 17 as zero. The cast keeps only the low 16 bits, so a single-word field set to 70000
        /// (0x11170) comes out as 0x1170, which is 4464.
        /// </summary>
        public ushort[] ToWords()
        {
            ushort[] o = new ushort[Config.ParamCount];
            o[0] = (ushort)this.GetMode();
            o[1] = (ushort)this.GetFlags();
            o[2] = (ushort)this.Parity;
            o[3] = (ushort)this.GetPitchA();
            o[4] = (ushort)this.GetPitchB();
            o[5] = (ushort)this.GetGainA();
            o[6] = (ushort)this.GetGainB();
            o[7] = (ushort)this.GetOffsetA();
            // The shift is applied before the mask. A negative rate's sign-filled bits are
            // therefore cut to 16, so -1 becomes 0xFFFF and 0xFFFF, and LoadFromWords joins these
            // back to -1.
            o[8] = (ushort)(this.GetRateA() >> 16 & 0xFFFF);
            o[9] = (ushort)(this.GetRateA() & 0xFFFF);
            o[10] = (ushort)(this.GetRateB() >> 16 & 0xFFFF);
            o[11] = (ushort)(this.GetRateB() & 0xFFFF);
            o[12] = (ushort)(this.GetRateC() >> 16 & 0xFFFF);
            o[13] = (ushort)(this.GetRateC() & 0xFFFF);
            o[14] = (ushort)(this.GetRateD() >> 16 & 0xFFFF);
            o[15] = (ushort)(this.GetRateD() & 0xFFFF);

            o[18] = (ushort)this.GetLevelA();
            o[19] = (ushort)this.GetLevelB();

            return o;
        }


        /// <summary>
        /// Returns levels C through F in the order of input positions 21 to 24. Level G is not
        /// included here.
        /// </summary>
        public ushort[] ToExtraWords()
        {
            ushort[] o = new ushort[Config.ShortCount];
            o[0] = (ushort)this.GetLevelC();
            o[1] = (ushort)this.GetLevelD();
            o[2] = (ushort)this.GetLevelE();
            o[3] = (ushort)this.GetLevelF();
            return o;
        }
        /// <summary>
        /// Lays out four words in the order of input positions 60 to 63: thresholdF high word,
        /// thresholdF low word, then the float's high and low words.
        /// </summary>
        public ushort[] ToFloatWords()
        {
            ushort[] x = new ushort[Config.FloatWordCount];
            x[0] = (ushort)(this.GetThresholdF() >> 16 & 0xFFFF);
            x[1] = (ushort)(this.GetThresholdF() & 0xFFFF);
            // When BitConverter.IsLittleEndian is true, byte 3 is the most significant byte. For
            // 1.0f the bytes are 00 00 80 3F, so x[2] is 0x3F80 and x[3] is 0x0000, which is the
            // pair LoadFromWords expects.
            byte[] o = BitConverter.GetBytes(GetScale());
            x[2] = (ushort)(o[3] << 8 | o[2]);
            x[3] = (ushort)(o[1] << 8 | o[0]);
            return x;
        }

        /// <summary>
        /// Each name array is filled once, during static initialization, from the string table.
        /// Callers pick an entry by its position, so the order of the elements matters.
        /// </summary>
        public static readonly string[] PrefixNames = new string[2] {
            StringTable.StringResources.GetString(30),
            StringTable.StringResources.GetString(58)
        };
        /// <summary>
        /// RegisterNames holds sixteen entries, one for each position from 0 to 15.
        /// </summary>
        public static readonly string[] RegisterNames = new string[16] {
            StringTable.StringResources.GetString(74),
            StringTable.StringResources.GetString(84),
            StringTable.StringResources.GetString(96),
            StringTable.StringResources.GetString(108),
            StringTable.StringResources.GetString(120),
            StringTable.StringResources.GetString(132),
            StringTable.StringResources.GetString(146),
            StringTable.StringResources.GetString(160),
            StringTable.StringResources.GetString(174),
            StringTable.StringResources.GetString(188),
            StringTable.StringResources.GetString(202),
            StringTable.StringResources.GetString(216),
            StringTable.StringResources.GetString(230),
            StringTable.StringResources.GetString(246),
            StringTable.StringResources.GetString(262),
            StringTable.StringResources.GetString(278)
        };
        public static readonly string[] ModeNames = new string[4] {
            StringTable.StringResources.GetString(294),
            StringTable.StringResources.GetString(304),
            StringTable.StringResources.GetString(314),
            StringTable.StringResources.GetString(324)
        };

        /// <summary>
        /// The first ChannelNames entry uses the same string table entry as the first entry of
        /// SwitchNames.
        /// </summary>
        public static readonly string[] ChannelNames = new string[6] {
            StringTable.StringResources.GetString(334),
            StringTable.StringResources.GetString(344),
            StringTable.StringResources.GetString(356),
            StringTable.StringResources.GetString(368),
            StringTable.StringResources.GetString(382),
            StringTable.StringResources.GetString(396)
        };
        public static readonly string[] ErrorNames = new string[8] {
            StringTable.StringResources.GetString(410),
            StringTable.StringResources.GetString(434),
            StringTable.StringResources.GetString(458),
            StringTable.StringResources.GetString(480),
            StringTable.StringResources.GetString(498),
            StringTable.StringResources.GetString(522),
            StringTable.StringResources.GetString(546),
            StringTable.StringResources.GetString(568)
        };
        public static readonly string[] UnitNames = new string[3] {
            StringTable.StringResources.GetString(586),
            StringTable.StringResources.GetString(598),
            StringTable.StringResources.GetString(610)
        };
        /// <summary>
        /// ToggleNames, AltToggleNames, ExtraToggleNames and SpareToggleNames are all built from
        /// the same two string table entries. They hold equal strings in four separate arrays.
        /// </summary>
        public static readonly string[] ToggleNames = new string[2] {
            StringTable.StringResources.GetString(622),
            StringTable.StringResources.GetString(630)
        };
        public static readonly string[] AltToggleNames = new string[2] {
            StringTable.StringResources.GetString(622),
            StringTable.StringResources.GetString(630)
        };
        public static readonly string[] ExtraToggleNames = new string[2] {
            StringTable.StringResources.GetString(622),
            StringTable.StringResources.GetString(630)
        };
        public static readonly string[] SpareToggleNames = new string[2] {
            StringTable.StringResources.GetString(622),
            StringTable.StringResources.GetString(630)
        };
        /// <summary>
        /// The second SwitchNames entry is fetched from a string table entry that none of the other
        /// arrays use.
        /// </summary>
        public static readonly string[] SwitchNames = new string[2] {
            StringTable.StringResources.GetString(334),
            StringTable.StringResources.GetString(638)
        };

        /// <summary>
        /// SuffixNames is built from two string table entries that no other array here uses.
        /// </summary>
        public static readonly string[] SuffixNames = new string[2] {
            StringTable.StringResources.GetString(646),
            StringTable.StringResources.GetString(660)
        };

        /// <summary>
        /// These defaults are static readonly rather than const. Code that uses them reads the
        /// values at run time instead of copying them in when it compiles.
        /// </summary>
        public static readonly int DefaultMode = 0;
        public static readonly int OnValue = 1;

        public static readonly int OffValue = 0;
        public static readonly int Resolution = 8;
        public static readonly int Divider = 2;
        public static readonly int Enabled = 1;
        public static readonly int Bypass = 0;
        public static readonly int Retries = 10;


        /// <summary>
        /// MinGain and MaxGain hold the same value.
        /// </summary>
        public static readonly int MinGain = 0;
        public static readonly int MaxGain = 0;
        public static readonly int Phase = 0;
        public static readonly int Polarity = 0;
        public static readonly int Lock = 0;
        public static readonly int Reset = 0;
        public static readonly int Sync = 0;
        public static readonly int Invert = 1;
        public static readonly int Holdoff = 0;
        public static readonly int Sleep = 0;
        public static readonly int Wake = 0;
        public static readonly int Standby = 0;
        public static readonly int Mute = 0;
        /// <summary>
        /// FloorLevel is the only negative value among these defaults.
        /// </summary>
        public static readonly int FloorLevel = -20000;
        public static readonly int Offset = 0;
        public static readonly int Trim = 0;
        public static readonly int TrimFraction = 0;
        public static readonly int Tilt = 0;
        public static readonly int Shift = 0;
        //32位浮点数
        public static readonly float UnitScale= 1.0f;

    }
}
