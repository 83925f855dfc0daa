/*
 * Holds one channel attribute of a fixture as public fields, plus coarse and fine DMX numbers that
 * change only through setDMX and clearDMX. MaxDMX takes its range from whether a fine channel is
 * set, and CompareTo orders attributes by coarse channel. copy makes a shallow clone with no value
 * table. copyAll gives the clone its own copy of the table, so editing one table never changes the
 * other.
 */
#region Using Directives

using System;
using System.Data;

#endregion

namespace SybeFen
{
    /// <summary>
    /// One channel attribute of a fixture: its dictionary names, DMX numbers, default and
    /// highlight values and named value ranges.
    /// </summary>
    public class FixtureAttribute : IComparable
    {
        public string attrName;
        public string feature;
        public string preset;
        public string chineseName;
        public string originalName;
        public string PhysFrom;
        public string PhysTo;
        public bool isColorMix;
        public bool isInvert;
        /// <summary>
        /// May be null. copy always leaves it null, and frmChannelSet supplies an empty table
        /// before editing.
        /// </summary>
        public DataTable channelSets;

        /// <summary>
        /// 0 means no channel is assigned; both numbers are 0 after construction and after
        /// clearDMX.
        /// </summary>
        private int coarse;
        private int fine;

        public FixtureAttribute()
        {
        }

        public FixtureAttribute(string attribute, string feature, string preset)
        {
            this.attrName = attribute;
            this.feature = feature;
            this.preset = preset;
        }

        public string ATTRNAME
        {
            // attrName must be set first, because ToUpper on null throws, as it does after the
            // parameterless constructor.
            get { return attrName.ToUpper(); }
        }

        public int Coarse
        {
            get { return coarse; }
        }

        public int Fine
        {
            get { return fine; }
        }

        public double DefValue { get; set; }

        public double HLValue { get; set; }

        /// <summary>
        /// 16 bit with a fine channel, else 8 bit.
        /// </summary>
        public int MaxDMX
        {
            // For example, coarse 1 with fine 2 gives 65535, while fine 0 gives 255 whatever
            // coarse holds.
            get { return fine > 0 ? 65535 : 255; }
        }

        public void setDMX(int channel, bool isFine)
        {
            // One call sets one number, so a 16-bit attribute needs two calls, as the test helper
            // makes.
            if (isFine)
                fine = channel;
            else
                coarse = channel;
        }

        public void clearDMX()
        {
            coarse = 0;
            fine = 0;
        }

        /// <summary>
        /// 复制全部字段，值表也复制一份。
        /// </summary>
        public FixtureAttribute copyAll()
        {
            FixtureAttribute attr = copy();
            if (channelSets != null)
                attr.channelSets = channelSets.Copy();
            return attr;
        }

        /// <summary>
        /// 复制除值表以外的字段。
        /// </summary>
        public FixtureAttribute copy()
        {
            // MemberwiseClone copies the field values, which would share the DataTable reference;
            // nulling it keeps the clone from editing the source table.
            FixtureAttribute attr = (FixtureAttribute)MemberwiseClone();
            attr.channelSets = null;
            return attr;
        }

        /// <summary>
        /// Orders by coarse channel for ArrayList.Sort.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Throws InvalidCastException for other types. Attributes with equal coarse numbers
            // compare equal, such as two fine-only ones at coarse 0.
            return coarse.CompareTo(((FixtureAttribute)obj).coarse);
        }
    }
}
