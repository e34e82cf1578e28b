/*
 * Localized price for one product: the country, the ISO currency code and a decimal amount. It
 * serializes as a uint version followed by the three fields, in a fixed order shared by BinRead
 * and BinWrite.
 */
using TangoSim;

namespace TangoMeta
{
    public class XsollaLocalPrice : IBinReadWrite
    {
        #region IBinReadWrite
        
        private const uint cCurrentBinaryVersion = 0;

        public uint BinaryVersion { get; protected set; }
        
        public string Country { get; set; }
        public string ISOCurrency { get; set; }
        /// <summary>
        /// A decimal keeps the amount exact; FMetaCommandGenerateXsollaToken rejects values at or
        /// below 0.1 before sending it.
        /// </summary>
        public decimal Price { get; set; }

        public bool BinRead(FBinReader reader)
        {
            // The version read is kept in BinaryVersion, while BinWrite always writes the constant
            // 0.
            this.BinaryVersion = reader.ReadUInt();

            this.Country = reader.ReadNullableString();
            this.ISOCurrency = reader.ReadNullableString();
            this.Price = reader.ReadDecimal();

            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);

            writer.WriteNullableString(this.Country);
            writer.WriteNullableString(this.ISOCurrency);
            writer.Write(this.Price);
        }

        #endregion IBinReadWrite
    }
}
