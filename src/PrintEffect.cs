/*
 * Builds a per-nozzle bit mask from a text file of hexadecimal words, which may be a loose .eff
 * file or an entry in a per-printer zip archive; when no file is named, an all-ones default is
 * used instead. The loading constructors pass the parsed 32-bit words to ExpandEffectData. That
 * method widens them into 64-bit words by bit depth, rotates the pattern by the X and Y offsets
 * and adds blank rows for the unusable top and bottom nozzles. makeMaskData then turns each row
 * into a byte array. stopNozzle and correctNozzle edit effectData rows in place but do not refresh
 * maskData, so maskData reflects the last makeMaskData call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Net.NetworkInformation;
using NLog;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip;

namespace WPS
{
    public class PrintEffect
    {
        /// <summary>
        /// Width counts bits per row and Height counts rows; after a full expansion Width is a
        /// multiple of 64 and Height is the full nozzle count.
        /// </summary>
        private Size size;
        private String fileName;

        /// <summary>
        /// Row-major words, size.Width/64 per row.
        /// </summary>
        public List<UInt64> effectData;
        /// <summary>
        /// Shift applied during expansion; a negative value is wrapped by adding one width or
        /// height.
        /// </summary>
        public Point offset;

        private int bpp;

        public Size GetSize()
        {
            return this.size;
        }

        public String GetFileName()
        {
            return this.fileName;
        }

        /// <summary>
        /// One array of size.Width/8 bytes per row.
        /// </summary>
        public List<Byte[]> maskData=new List<byte[]>();

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public PrintEffect()
        {
            this.size = new Size();
            this.effectData = new List<ulong>();
            this.fileName = "";
            this.offset = new Point();
            this.bpp = 1;
        }

        ~PrintEffect()
        {
            if (this.effectData != null)
            {
                if (this.effectData.Count > 0)
                {
                    this.effectData.Clear();
                }
            }
        }

        /// <summary>
        /// Expects size to hold the file's width and height and fileEffectData to hold Width/32
        /// words per row. A non-positive height returns at once with nothing changed. If the final
        /// height check fails, effectData is left empty.
        /// </summary>
        private void ExpandEffectData(List<uint> fileEffectData, int numberOfNozzle, int ngTop, int ngBottom, int bitPerPixcel)
        {
            if (size.Height <= 0)
                return;
            // Number of 32-bit file words per row.
            int stepPerPlane = this.size.Width / 32;
            if (bitPerPixcel == 1)
            {
                // Each output word joins two file words, high then low, with indices wrapping
                // within the row, so the row is written out twice and the width doubles. With
                // words w0 w1 w2, a row becomes (w0,w1)(w2,w0)(w1,w2).
                for (int y = 0; y < this.size.Height; y++)
                {
                    int stepPerLine = stepPerPlane * y;
                    for (int x = 0; x < stepPerPlane * 2; x += 2)
                    {
                        this.effectData.Add((((UInt64)fileEffectData[(x) % (stepPerPlane) + stepPerLine]) << 32) | fileEffectData[(x + 1) % (stepPerPlane) + stepPerLine]);
                    }
                }
                this.size.Width = this.size.Width * 2;
            }
            else if (bitPerPixcel == 2)
            {
                // Each 4-bit group of a file word, lowest first, is replaced by its table byte,
                // and the eight bytes are packed into one 64-bit word, so each file word yields
                // one output word. Any depth other than 1 or 2 leaves effectData as it was.
                int newWidth = this.size.Width * 2;
                byte[] buff = new byte[8];
                byte[] matchByte2To4 = new byte[] { 0x00, 0x03, 0x0C, 0x0F, 0x30, 0x33, 0x3C, 0x3F, 0xC0, 0xC3, 0xCC, 0xCF, 0xF0, 0xF3, 0xFC, 0xFF };
                List<ulong> newEffectData = new List<ulong>();
                for (int fileEffectLoop = 0; fileEffectLoop < fileEffectData.Count; fileEffectLoop++)
                {
                    for (int k = 0, idx = 0; idx < 32 && k < newWidth; idx += 4)
                    {
                        buff[k++] = matchByte2To4[(int)(fileEffectData[fileEffectLoop] >> idx) & 0x0F];
                        if (k == 8)
                        {
                            newEffectData.Add(BitConverter.ToUInt64(buff));
                            k = 0;
                        }
                    }
                }
                effectData.Clear();
                effectData = newEffectData;
                this.size.Width = newWidth;
            }
            if (this.offset.X < 0)
                this.offset.X += this.size.Width;
            if (this.offset.Y < 0)
                this.offset.Y += this.size.Height;

            // 拡張ここから
            //　・ノズル指定 
            //　・ノズルOFFSET(X):ノズル全列を幅方向(X軸)にシフト。ラスタの長さは固定にするため巡回してRotate。
            //　　ノズル指定範囲から外れた余白に割当てる(65 row以上はRasterを反転して割当てる)
            //　・ノズルOFFSET(Y):ノズル列全体を高さ方向(Y軸)にシフト。高さは固定にするため巡回してRotate。

            int numValidNozzle = numberOfNozzle - ngBottom - ngTop;
            // From here on, rows are counted in 64-bit words.
            stepPerPlane = this.size.Width / 64;

            // Holds the valid nozzle rows after the Y shift; the X shift also uses its first row
            // as scratch space.
            ulong[] allNozzleScanData = new ulong[stepPerPlane * numValidNozzle];
            ulong[] scanOffsetShiftData = new ulong[stepPerPlane];



            //　・ノズルOFFSET(X)：ノズル全列を幅方向(X軸)にシフト ラスタの長さは固定にするため巡回してRotate
            if (this.offset.X > 0)
            {
                // The X shift is counted in bits scaled by depth: offsetX whole words plus
                // offsetShiftBit bits. For example, offset.X 70 at one bit per pixel gives 1 word
                // and 6 bits.
                int offsetX = this.offset.X * bitPerPixcel / 64;
                int offsetShiftBit = (this.offset.X * bitPerPixcel) % 64;
                for (int y = 0; y < this.size.Height; y++)
                {
                    for (int shiftBlock = 0; shiftBlock < stepPerPlane; shiftBlock++)
                    {
                        allNozzleScanData[(((stepPerPlane - 1 - shiftBlock))) ] = this.effectData[y*stepPerPlane+(shiftBlock + offsetX) % stepPerPlane];
                    }
                    for (int shiftBlock = 0; shiftBlock < stepPerPlane; shiftBlock++)
                    {
                        // Each new word is its own word shifted left, joined with the top bits of
                        // the next word, wrapping at the end. Together the three loops rotate the
                        // row left by offset.X*bitPerPixcel bits. The guard matters because C#
                        // masks a ulong shift of 64 to 0, which would OR in the whole neighbour.
                        scanOffsetShiftData[(((stepPerPlane - 1 - shiftBlock))) ] =
                            (allNozzleScanData[((stepPerPlane - 1 - shiftBlock))]  << offsetShiftBit) |
                            ((offsetShiftBit > 0) ? (allNozzleScanData[((stepPerPlane * 2 - 1 - shiftBlock - 1) % stepPerPlane) ]
                            >> (64 - offsetShiftBit)) : 0);
                    }
                    for (int shiftBlock = 0; shiftBlock < stepPerPlane; shiftBlock++)
                    {
                        this.effectData[y * stepPerPlane + shiftBlock] =
                            scanOffsetShiftData[((stepPerPlane - 1 - shiftBlock))] ;
                    }
                }
            }

            //　・ノズルOFFSET(Y)：ノズル列全体を高さ方向(Y軸)にシフト 
            for (int y = 0; y < numValidNozzle; y++)
            {
                if (y < this.size.Height) 
                {
                    for (int x = 0; x < stepPerPlane; x++)
                    {
                        allNozzleScanData[y * stepPerPlane + x] = this.effectData[((y + this.offset.Y)% this.size.Height )* stepPerPlane + x];
                    }
                }
                else if (y >= this.size.Height)
                {
                    for (int x = 0; x < stepPerPlane; x++)
                    {
                        allNozzleScanData[y * stepPerPlane + x] = ~this.effectData[((this.size.Height - 1 - ((y + this.offset.Y) % this.size.Height))        % this.size.Height) * stepPerPlane + x];
                    }
                }
                else
                {
                    for (int x = 0; x < stepPerPlane; x++)
                    {
                        allNozzleScanData[y * stepPerPlane + x] = UInt64.MaxValue;
                    }
                }
            }

            // effectData is refilled only when the effect height plus the unusable nozzles equals
            // numberOfNozzle.
            this.effectData.Clear();
            if (this.size.Height + ngBottom + ngTop == numberOfNozzle)
            {
                // Insert Nozzles out of range
                ulong[] outOfRangeArea = new ulong[stepPerPlane];
                for (int x = 0; x < ngTop; x++)
                {
                    this.effectData.AddRange(outOfRangeArea);
                }
                this.effectData.AddRange(allNozzleScanData);
                for (int x = 0; x < ngBottom; x++)
                {
                    this.effectData.AddRange(outOfRangeArea);
                }
                this.size.Width = stepPerPlane * 64;
                this.size.Height = numberOfNozzle;
            }
        }

        /// <summary>
        /// Only the lists are duplicated, so the byte arrays inside maskData are shared with the
        /// source.
        /// </summary>
        public PrintEffect(PrintEffect? source)
        {
            this.size = new Size(source.size.Width, source.size.Height);
            this.effectData = new List<ulong>(source.effectData);
            this.fileName = source.fileName;
            this.bpp = source.bpp;
            this.offset = new Point(new Size(source.offset));
            this.maskData = new List<byte[]>(source.maskData);
        }

        /// <summary>
        /// Loads a file whose extension contains eff in any letter case. If the height on the first
        /// line is not numberOfNozzle - ngTop - ngBottom, an error is logged, size is zeroed and no
        /// mask is built. A matching name whose file is missing leaves size zero, so makeMaskData
        /// adds no rows.
        /// </summary>
        public PrintEffect(String fullFileName, int numberOfNozzle, int ngTop, int ngBottom, int bitPerPixcel, Point refOffset)
        {
            this.size = new Size();
            List<uint> fileEffectData = new List<uint>();
            StreamReader? reader;

            this.fileName = fullFileName;
            this.bpp = bitPerPixcel;
            this.offset = refOffset;
            this.effectData = new List<ulong>();

            if (fullFileName != "" && Path.GetExtension(fullFileName).IndexOf("eff", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (File.Exists(fullFileName) == true)
                {
                    using (reader = new StreamReader(fullFileName, Encoding.UTF8))
                    {
                        // The first line is width,height. Each later line is split on commas and
                        // every non-empty part is parsed as a hexadecimal word; an invalid part
                        // makes Convert.ToUInt32 throw.
                        string[] stData = reader.ReadLine().Split(',');
                        this.size = new Size(int.Parse(stData[0]), int.Parse(stData[1]));
                        if (this.size.Height != numberOfNozzle - ngBottom - ngTop)
                        {
                            logger.Error("Number of nozzle in EFF file does not match actual number of nozzle");
                            this.size = new Size(0, 0);
                            reader.Close();
                            return;
                        }
                        while (reader != null && !reader.EndOfStream)
                        {
                            foreach (string comma in reader.ReadLine().Split(",", StringSplitOptions.RemoveEmptyEntries))
                            {
                                fileEffectData.Add(Convert.ToUInt32(comma, 16));
                            }
                        }
                        reader.Close();
                    }
                    ExpandEffectData(fileEffectData, numberOfNozzle, ngTop, ngBottom, bitPerPixcel);
                }
            }
            else
            {
                // At one bit per pixel, this single all-ones 32-bit word per valid nozzle expands
                // to one all-ones 64-bit word per row.
                uint data = UInt32.MaxValue;
                for (int i = 0; i < numberOfNozzle - ngTop - ngBottom; i++)
                {
                    fileEffectData.Add(data);
                }
                this.size = new Size(32, fileEffectData.Count);
                ExpandEffectData(fileEffectData, numberOfNozzle, ngTop, ngBottom, bitPerPixcel);
            }
            this.makeMaskData();
        }

        /// <summary>
        /// Prefers the first printerName file with a .zip extension in any case. Only when there is
        /// none does it try a loose effectName_effectNum.eff, then effectName.EFF. A null effectNum
        /// makes the first name effectName_.eff, because null concatenates as empty.
        /// </summary>
        public PrintEffect(string baseDirectory, String printerName, String effectName, int numberOfNozzle, int ngTop, int ngBottom, int bitPerPixcel, Point refOffset, String effectNum = null)
        {
            this.size = new Size();
            List<uint> fileEffectData = new List<uint>();

            String filePath = "";
            StreamReader? reader = null;
            this.fileName = effectName;
            this.bpp = bitPerPixcel;
            this.offset = refOffset;
            this.effectData = new List<ulong>();

            String[] zipFiles = Directory.GetFiles(baseDirectory, printerName + ".*");
            foreach (var zipFile in zipFiles)
            {
                if (Path.GetExtension(zipFile.ToUpper()) == ".ZIP")
                {
                    filePath = zipFile;
                    break;
                }
            }
            if (filePath == "")
            {
                string wkpath = "";
                filePath = Path.Combine(baseDirectory, effectName);
                wkpath = filePath + "_" + effectNum + ".eff";
                if (File.Exists(wkpath))
                {
                    filePath = wkpath;
                }
                else if (File.Exists(filePath + ".EFF"))
                    filePath += ".EFF";
                else
                    filePath = "";
            }
            // An empty effectName, or no file found, uses the all-ones default; a chosen path that
            // does not exist leaves size zero and no mask.
            if (filePath != "" && effectName != "")
            {
                if (File.Exists(filePath) == true)
                {
                    ZipFile? CTABzip = null;
                    String entryPath = "";
                    try
                    {
                        if (Path.GetExtension(filePath.ToUpper()) == ".ZIP")
                        {
                            CTABzip = new ZipFile(filePath);
                            CTABzip.Password = CryptographyUtil.AesDecrypt("");
                            entryPath = effectName;
                            // The numbered entry is tried before the plain name; if neither
                            // exists, reader stays null and nothing is loaded.
                            if (effectNum != null)
                            {
                                entryPath = entryPath + "_" + effectNum;
                            }
                            var zipCTAB = CTABzip.GetEntry(entryPath + ".eff");
                            if (zipCTAB == null && effectNum != null)
                            {
                                entryPath = effectName;
                                zipCTAB = CTABzip.GetEntry(entryPath + ".eff");
                            }

                            if (zipCTAB != null)
                                reader = new StreamReader(CTABzip.GetInputStream(zipCTAB), new UTF8Encoding(false));
                        }
                        else
                        {
                            entryPath = filePath;
                            reader = new StreamReader(filePath, Encoding.UTF8);
                        }

                        if (reader != null)
                        {
                            // fileName becomes the entry name or the path actually read. Unlike
                            // the other constructor, a height mismatch here zeroes size without
                            // logging.
                            this.fileName = entryPath;
                            string[] stData = reader.ReadLine().Split(',');
                            this.size = new Size(int.Parse(stData[0]), int.Parse(stData[1]));
                            if (this.size.Height != numberOfNozzle - ngBottom - ngTop)
                            {
                                this.size = new Size(0,0);
                            }
                            else
                            {
                                while (reader != null && !reader.EndOfStream)
                                {
                                    foreach (string comma in reader.ReadLine().Split(',', StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        fileEffectData.Add(Convert.ToUInt32(comma, 16));
                                    }
                                }
                                ExpandEffectData(fileEffectData, numberOfNozzle, ngTop, ngBottom, bitPerPixcel);
                                makeMaskData();
                            }
                            reader.Close();
                        }
                    }
                    finally
                    {
                        // Runs even when parsing throws, so the reader and archive are always
                        // closed.
                        reader?.Close();
                        if (CTABzip != null)
                        {
                            CTABzip.Close();
                        }
                    }
                }
            }
            else
            {
                uint data = UInt32.MaxValue;
                for (int i = 0; i < numberOfNozzle - ngTop - ngBottom; i++)
                {
                    fileEffectData.Add(data);
                }
                this.size = new Size(32, fileEffectData.Count);
                ExpandEffectData(fileEffectData, numberOfNozzle, ngTop, ngBottom, bitPerPixcel);
                makeMaskData();
            }
        }

        /// <summary>
        /// Only relabels the dimensions and never reshapes the data. It succeeds when effectData
        /// already holds ceil(width/64)*height words; for example, 100 by 10 needs 20 words.
        /// </summary>
        public Boolean ChangeSize(Size newSize)
        {
            Boolean ret = false;

            if(this.effectData.Count >= Math.Ceiling((double)newSize.Width/64)*newSize.Height)
            {
                this.size = newSize;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// start is a zero-based row. Rows up to start+numStopNozzles are zeroed, clipped to the
        /// height, and nothing changes when width is 0 or start is past the last row.
        /// </summary>
        public void stopNozzle(int start, int numStopNozzles)
        {
            if (this.size.Width == 0) return;

            if (start >= this.size.Height)
                return;

            int end = Math.Min(start + numStopNozzles, this.size.Height);

            for (int h = start; h < end; h++)
            {
                for (int i = 0; i < this.size.Width / 64; i++)
                {
                    this.effectData[h * (this.size.Width / 64) + i] = 0;
                }
            }
        }
        
        /// <summary>
        /// Each word is written most significant byte first on any platform, so bit 63 of a row's
        /// first word becomes the top bit of byte 0.
        /// </summary>
        public void makeMaskData()
        {
            maskData.Clear();
            for (int h = 0; h < this.size.Height; h++)
            {
                byte[] data = new byte[this.size.Width / 8];
                int step = this.size.Width / 64;
                for (int x = 0; x < step; x++)
                {
                    byte[] get = BitConverter.GetBytes(this.effectData[h * step + x]);
                    for (int rev = 0; rev < get.Length; rev++)
                    {
                        data[x * 8 + rev] = BitConverter.IsLittleEndian ? get[(get.Length - (rev + 1))] : get[rev];
                    }
                }
                maskData.Add(data);
            }
        }

        /// <summary>
        /// Moves a nozzle's set pixels onto alternate nozzles and then blanks that nozzle. Nozzle
        /// numbers are one-based. The method returns false with nothing changed when there are no
        /// alternates, the number is outside 1..Height, or rows are narrower than one word.
        /// </summary>
        public bool correctNozzle(int nozzleTobeCorrected, List<int> alternateNozzles, int bitPerPixcel)
        {
            bool ret = false;
            if (alternateNozzles.Count < 1 || nozzleTobeCorrected <= 0 ||
                    nozzleTobeCorrected > this.size.Height || this.size.Width < 64)
            {
                return ret;
            }
            int wNozzle = nozzleTobeCorrected - 1;
            int step = this.size.Width / 64;
            // Array ranges make copies, so edits to refMask and swapMask reach effectData only
            // through the write-back below.
            UInt64[] refMask = this.effectData.ToArray()[(step*wNozzle) .. (step*wNozzle+ step)];
            UInt64[][] swapMask = new UInt64[alternateNozzles.Count][];
            int[] useCounter = new int[alternateNozzles.Count];
            int wLoop = 0;
            int sumCount = 0;
            // useCounter holds each alternate's set-bit count, taken over both 32-bit halves of
            // every word; sumCount is their total.
            foreach (var nozzle in alternateNozzles)
            {
                swapMask[wLoop] = this.effectData.ToArray()[(step*(nozzle-1)) .. (step*(nozzle-1)+ step)];
                useCounter[wLoop] = 0;
                foreach(UInt64 auData in swapMask[wLoop])
                {
                    UInt32[] unit32ary = new UInt32[2];
                    Buffer.BlockCopy(BitConverter.GetBytes(auData), 0, unit32ary, 0, sizeof(UInt64) );
                    foreach(UInt32 aud in unit32ary)
                    {
                        useCounter[wLoop] += (int)PassDivider.NumberOfSetBits(aud);
                    }
                }
                sumCount += useCounter[wLoop];
                wLoop++;
            }
            // altnativeNozzle[index] = index of useCounter
            int[] altnativeNozzle = new int[alternateNozzles.Count];
            // Orders alternate indices by descending count. On a tie the later alternate takes the
            // earlier rank, because each match overwrites the previous choice unless that index
            // was already placed.
            int[] wUseCounter = (int[])useCounter.Clone();
            Array.Sort(wUseCounter);
            Array.Reverse(wUseCounter);

            for (int wloop = 0; wloop < alternateNozzles.Count; wloop++)
            {
                for (int wloop2 = 0; wloop2 < alternateNozzles.Count; wloop2++)
                {
                    if (wUseCounter[wloop] == useCounter[wloop2])
                    {
                        if (Array.IndexOf(altnativeNozzle, wloop2, 0, wloop) >= 0)
                            continue;
                        else
                            altnativeNozzle[wloop] = wloop2;
                    }
                }
            }
            // Every threshold starts at sumCount, so the first round always produces a pick.
            int[] threshold = new int[alternateNozzles.Count];
            for (int wloop = 0; wloop < alternateNozzles.Count; wloop++)
            {
                threshold[altnativeNozzle[wloop]] = sumCount;
            }
            for (int wLoopBlock = 0;  wLoopBlock<refMask.Length; wLoopBlock++) {
                // Pixels are tested from the least significant bit in steps of the bit depth; at 2
                // bits both bits of a pair move together.
                for (int wLoopBat = 0; wLoopBat < 64; wLoopBat+= bitPerPixcel)
                {
                    UInt64 target = (UInt64)((bitPerPixcel==1?1L:3L) << wLoopBat);
                    if ((refMask[wLoopBlock] & target) != 0)
                    {
                        int altnativeNozzleNo = -1;
                        while (altnativeNozzleNo < 0)
                        {
                            // Each round adds every alternate's count to its threshold; the
                            // highest one at or above sumCount wins, earliest rank on ties, and is
                            // reduced modulo sumCount. With counts 30 and 10, thresholds 40,40
                            // become 70,50 and the first alternate wins, dropping to 30. Then
                            // 60,60 picks it again, leaving 20,60, and 50,70 picks the second.
                            // Busier alternates therefore receive more pixels, and when every
                            // count is zero the first rank always wins.
                            for (int wloop = 0; wloop < alternateNozzles.Count; wloop++)
                            {
                                threshold[altnativeNozzle[wloop]] += useCounter[altnativeNozzle[wloop]];
                            }
                            int maxValue = threshold.Max();
                            for (int wloop = 0; wloop < alternateNozzles.Count && maxValue >= sumCount; wloop++)
                            {
                                if (altnativeNozzleNo < 0 && threshold[altnativeNozzle[wloop]] == maxValue)
                                {
                                    altnativeNozzleNo = wloop;
                                    if (sumCount > 0) threshold[altnativeNozzle[wloop]]  %= sumCount; ;
                                }
                            }
                        }
                        if (altnativeNozzleNo < 0)
                        {
                            altnativeNozzleNo = 0;
                            threshold[altnativeNozzle[0]] = 0;
                        }
                        swapMask[altnativeNozzle[altnativeNozzleNo]][wLoopBlock] |= target;
                    }
                }
            }
            // Alternate rows are written back in their original order before the corrected row is
            // zeroed; maskData is not rebuilt.
            for(int wloop = 0; wloop < alternateNozzles.Count; wloop++)
            {
                for (int wLoopBlock = 0; wLoopBlock < step; wLoopBlock++)
                {
                    this.effectData[(alternateNozzles[wloop] - 1) * step + wLoopBlock] = swapMask[wloop][wLoopBlock];
                }
            }
            
            this.stopNozzle(wNozzle, 1);

            ret = true;

            return ret;
        }
    }
}
