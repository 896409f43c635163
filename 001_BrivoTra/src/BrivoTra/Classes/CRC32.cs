/*
 * Computes the standard reflected CRC-32 (polynomial 0xEDB88320) of a whole file. The constructor
 * builds a 256-entry lookup table once, and GetCRC32FromFile then folds each file byte through
 * that table.
 */
using System;
using System.IO;

namespace BrivoTra.Classes
{
    class CRC32
    {
        private long[] pTable = new long[256];
        private long Poly = 0xedb88320;

        /// <summary>
        /// Each entry is its index shifted right eight times, XORing in Poly whenever the bit
        /// shifted out was 1; entry 0 stays 0.
        /// </summary>
        public CRC32()
        {
            long temp;
            for(int i=0;i<256;i++)
            {
                temp = i;
                for(int j=8;j>0;j--)
                {
                    if((temp & 1) == 1)
                    {
                        temp = (temp >> 1) ^ Poly;
                    }else
                    {
                        temp >>= 1;
                    }
                }
                pTable[i] = temp;
            }
        }

        public UInt32 GetCRC32FromFile(string FileName)
        {
            long lLength, dwCrc32;            
            int chunk_size = 0x1000;
            byte[] text;

            // The file is read in 4096-byte chunks, and the last chunk shrinks to what remains, so
            // a 5000-byte file is read as 4096 then 904 bytes.
            FileStream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            lLength = stream.Length;
            dwCrc32 = 0xFFFFFFFF;
            while(lLength > 0)
            {
                if (lLength < chunk_size)
                    chunk_size = (int)lLength;
                text = new byte[chunk_size];

                stream.Read(text, 0, chunk_size);
                for (int x = 0; x < chunk_size; x++)
                {
                    dwCrc32 = ((dwCrc32) >> 8) & 0x00FFFFFF ^ pTable[(dwCrc32 ^ text[x]) & 0xFF];
                }
                lLength -= chunk_size;
            }
            stream.Close();
            // Inverting the long also sets its upper bits, but the UInt32 cast keeps only the low
            // 32 bits.
            dwCrc32 = ~dwCrc32;
           

            return (UInt32)dwCrc32;
        }
    }
}
