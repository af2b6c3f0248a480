using System;
using System.Drawing.Imaging;

namespace FractalCompression
{
    /// <summary>
    /// Klasa "mapiranja" predstavlja podatak za jedan pomicni blok fraktalne kompresije
    /// </summary>
    public class FractalMap:IComparable<FractalMap>
    {
        /// <summary>
        /// 7+7+3+9+10 = 36 bits, matching the field widths in Compact and in the reading
        /// constructor.
        /// </summary>
        public const int CompactLength = 4 * 9;//36  //duzina kompresovanog zapisa u bitovima

        //pocetne pozicije u gornjem lijevom cosku
        public int X, Y;
        public int Isometry;
        public int LumShift;

        //kontrast i greska mapiranja
        public double Contrast;
        public double Error;

        public FractalMap()
        {
            // Neutral starting contrast; the random-init constructor in Chromosome sets the same
            // value.
            Contrast = 0.5;
        }


        /// <summary>
        /// Methoda za citanje N bitova (bitCount) pocevsi od pozicija (bytePos, BitPos) u nizu bytes.
        /// </summary>
        /// <param name="bytes">Niz bajtova u kom se nalaze bitovi koji se citaju</param>
        /// <param name="bytePos">U kom bajtu sa pozicije bitPos da citamo.</param>
        /// <param name="bitPos">Od kog bit-a da citamo.</param>
        /// <param name="bitCount">Broj bitova koje citamo.</param>
        /// <returns>Procitani bitovi zapisani u UShort (maksimalna duzina za 1 parametar mape je 2bajta)</returns>
        private ushort readValue(Byte[] bytes, ref int bytePos, ref int bitPos, int bitCount)
        {
            // Up to four bytes are loaded big-endian into a uint so that any field of up to 16
            // bits can be pulled out wherever it starts.
            uint val;
            Byte[] bytesToRead = new Byte[4];

            //kod za izvlacenje bitova sa pozicije bytePos niza bajtova byte            
            if (bytePos + 3 < bytes.Length)
                bytesToRead[0] = bytes[bytePos + 3];
            // Reads past the end of the array are replaced with zero bits instead of throwing.
            if (bytePos + 2 < bytes.Length)
                bytesToRead[1] = bytes[bytePos + 2];
            if (bytePos + 1 < bytes.Length)
                bytesToRead[2] = bytes[bytePos + 1];
            // The bytes are stored reversed so that BitConverter on a little-endian machine puts
            // bytes[bytePos] in the most significant byte.
            bytesToRead[3] = bytes[bytePos];

            //izvlacenje unsigned integer vrijednosti
            val = BitConverter.ToUInt32(bytesToRead, 0);

            //odbacivanje bitova koji nam nisu potrebni
            val <<= bitPos;
            // The left shift drops bits already read; the right shift keeps the top bitCount bits.
            // With bitPos 3 and 7 bits, that is stream bits 3..9.
            val >>= (32 - bitCount);

            //azuriranje pozicija bita koji se cita i byte-a koji se cita
            bitPos += bitCount;
            if (bitPos >= 8)
            {
                bytePos += bitPos / 8;
                bitPos = bitPos % 8;
            }

            return (UInt16)val;
        }

         /// <summary>
         /// Konstruktor koji cita mapiranje iz kompresovanog zapisa
         /// </summary>
         /// <param name="bytes">Bajtovi iz kojih citamo vrijednosti kompresovanog zapisa.</param>
         /// <param name="bytePos">Od kog bajta slijedi citanje u nizu bytes.</param>
         /// <param name="bitPos">Od kog bita u bajtu od bytePos da se cita.</param>
        public FractalMap(byte[] bytes, ref int bytePos, ref int bitPos)
        {
            //citanje parametara
            X = readValue(bytes, ref bytePos, ref bitPos, 7);
            Y = readValue(bytes, ref bytePos, ref bitPos, 7);
            Isometry = readValue(bytes, ref bytePos, ref bitPos, 3);
            // Undoes the +256 bias added in Compact, so 0..511 maps back to -256..255.
            LumShift = readValue(bytes, ref bytePos, ref bitPos, 9) - 256;
            // Contrast is fixed-point at 1/1024 per step; a stored value of 512 gives 0.5.
            Contrast = readValue(bytes, ref bytePos, ref bitPos, 10);
            Contrast /= 1024;
        }

        /// <summary>
        ///  Konstruktor kopije.
        /// </summary>
        /// <param name="map"></param>
        public FractalMap(FractalMap map)
        {
            X = map.X;
            Y = map.Y;
            Isometry = map.Isometry;
            LumShift = map.LumShift;
            Contrast = map.Contrast;
            Error = map.Error;
        }

        public override string ToString()
        {
            return "X:" + X + " Y:" + Y + " Iso:" + Isometry + " Lum:" + LumShift + " Con:" + Contrast;
        }




        /// <summary>
        /// Upisivanje "bitCount" bitova dobijenih od niza bytes u niz buffer, pocevsi od pozicija bytePos, bitPos.
        /// </summary>
        /// <param name="buffer">Niz u koji se upisuju bajtovi.</param>
        /// <param name="bytePos">Pozicija bajta celija u niz.</param>
        /// <param name="bitPos">Pozicija bita u bajtu.</param>
        /// <param name="bytes">Niz sa kojeg citamo bajtove.</param>
        /// <param name="bitCount">Broj bitova koje zelimo da upisemo.</param>
        /// <param name="byteCount">Broj bajtova iz niza bytes.</param>
        private void writeToBuffer(byte[] buffer, ref int bytePos, ref int bitPos, byte[] bytes, int bitCount, int byteCount)
        {
            // idemo kroz byteCount bajtova iz bytes niza
            for (int i = 0; i < byteCount; i++)
            {
                //bajt se dijeli na dio za tekuci i dio za sledeci bajt buffera
                byte val1 = (byte)((bytes[i]) >> bitPos);
                // This holds the bits that spill into the next buffer byte when the write does not
                // start on a byte boundary.
                byte val2 = (byte)((bytes[i]) << (8 - bitPos));
                buffer[bytePos] |= val1;
                // A spill past the end of the buffer is dropped.
                if (bytePos + 1 < buffer.Length)
                    buffer[bytePos + 1] |= val2;


                // Each pass writes at most 8 bits; a partial last byte advances the cursor by only
                // the bits that are left.
                int bits = (bitCount > 8) ? 8 : bitCount;
                if (bitPos + bits >= 8)
                    bytePos++;
                bitPos = (bitPos + bits) % 8;

                bitCount -= 8;
                //ako smo utrosili sve bitove onda stajemo
                if (bitCount <= 0)
                    return;
            }
        }
        /// <summary>
        /// Nije implementirana, vraca null. Nije koriscena u kodu.
        /// </summary>
        public byte[] Compact()
        {
            return null;
        }

        /// <summary>
        /// Aktuelna kompresovna metoda-za kodiranje zapisa u niz
        /// </summary>
        /// <param name="buffer"> Niz byteova u koji se sve upisuje</param>
        /// <param name="bytePos"></param>
        /// <param name="bitPos"></param>
        public void Compact(byte[] buffer, ref int bytePos, ref int bitPos)
        {

            //byteArray razmjera 2
            byte[] ba = new byte[2];


            //koordinate zauzimaju 7 bitova, pomjeraju se na pocetak bajta
            ba[0] = (byte)(X <<1);
            // Each field is left-aligned in ba, because writeToBuffer takes bits starting from the
            // top of each byte.
            writeToBuffer(buffer, ref bytePos, ref bitPos, ba, 7, 1);

            ba[0] = (byte)(Y <<1);
            writeToBuffer(buffer, ref bytePos, ref bitPos, ba, 7, 1);

            ba[0] = (byte)(Isometry<<5); //izometrija zauzima 3 bita
            writeToBuffer(buffer, ref bytePos, ref bitPos, ba, 3, 1);
            
            //LumShift se pomjera za 256 da bude pozitivan i zapisuje u 9 bitova
            uint toShift = (uint)((LumShift + 256) << 7);
            ba[0] = (byte)(toShift >> 8);
            ba[1] = (byte)toShift;
            writeToBuffer(buffer, ref bytePos, ref bitPos, ba, 9, 2);

            //kontrast se zapisuje u 10 bitova, pa je ogranicen na 1023
            int c = (int)(Contrast * 1024);
            // Kept to 0..1023, what the 10 bits hold and the reading constructor reads back; a
            // negative contrast becomes 0.
            c = Math.Min(Math.Max(c, 0), 1023);
            // Shifting by 6 left-aligns the 10 bits in 16.
            uint toContShift = (uint)(c << 6);
            ba[0] = (byte)(toContShift >> 8);
            ba[1] = (byte)toContShift;
            writeToBuffer(buffer, ref bytePos, ref bitPos, ba, 10, 2);
        }




        
        /// <summary>
        /// Metoda koja se koristi za sortiranje
        /// </summary>
        /// <param name="m"></param>
        public int CompareTo(FractalMap m)
        {
            //0 when all the data are the same, else ordered by X, Y, LumShift, Isometry and Contrast
            return (X, Y, LumShift, Isometry, Contrast).CompareTo((m.X, m.Y, m.LumShift, m.Isometry, m.Contrast));
        }

    }



}
