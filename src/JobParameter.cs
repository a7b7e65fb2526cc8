/*
 * Parses the printer-command header at the start of a print file into job settings. The
 * constructor first looks for one of two BEL-prefixed marker strings and keeps its defaults if
 * neither is present. Otherwise it runs a fixed sequence of byte searches, each finding a command
 * tag and reading its value up to the next delimiter. The tag commands are searched with no start
 * offset. The raster escape sequences (colour mode, width, compression, height, raster start) are
 * searched from the *FF job-settings terminator onward, so that terminator must be located first.
 * Every step treats a negative Program.ByteSearch result as "not found".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace WPS
{
    /// <summary>
    /// Fields keep the defaults set at the top of the constructor whenever their command is absent;
    /// colorMode stays null only when no marker string is found at all.
    /// </summary>
    public struct JobParameter
    {
        public String printQuality;
        public String pmStart;
        public String jobName;
        public String userName;
        public String modelID;
        /// <summary>
        /// Taken from the *IP value, with anything above 2 reset to 1; it is also the divisor
        /// applied to the raster width.
        /// </summary>
        public int? bitPerPix;
        public int? dotFamily;
        public int? dotSize;
        /// <summary>
        /// null when no marker is found, -1 when no ESC*r-…U sequence follows the job settings,
        /// otherwise the digit before U.
        /// </summary>
        public int? colorMode;
        public int direction;
        /// <summary>
        /// Width is the ESC*r…S value divided by bitPerPix and Height is the ESC*r…T value; each
        /// stays 0 when its sequence is absent.
        /// </summary>
        public Size orgFileImageSize;
        public int? compressMode;
        public String efPamarm;
        public String pmCommands;

        private int pmcStart;           // Index of Start of WPS printer Command
        private int startRasterData;       // Index of Start of Raster Ddata        

        public List<int> planeSelection;

        /// <summary>
        /// Every field is assigned up front so that each early return still leaves a fully defined
        /// value; later steps only overwrite these defaults.
        /// </summary>
        public JobParameter(byte[] orgFileHeader)
        {
            efPamarm = null;
            printQuality = "";
            pmStart = null;
            jobName = null;
            userName = null;
            modelID = null;
            bitPerPix = 1;    // 初期値を設定（１ビット色深度）
            dotFamily = 1;
            dotSize = 1;
            colorMode = null;
            direction = 1;
            orgFileImageSize = new Size(0, 0);
            compressMode = 0;    // ラスターデータの圧縮形式（初期値は非圧縮）
            pmCommands = null;
            pmcStart = 0;
            startRasterData = -1;
            planeSelection = new List<int>();

            // The second marker is tried only when the first is absent, and pmStart records
            // whichever one matched.
            String search = "\u0007Sybelix_PM";
            int dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search));

            if (dataPosition < 0)
            {
                search = "\u0007PtMngCom";
                dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search));
            }
            if (dataPosition < 0) return;
            pmStart = search;
            // Adding one skips the leading BEL byte.
            pmcStart = dataPosition + 1;

            //　プリントプロファイル／インク濃度判定
            //　濃度：*IP1,1;
            search = "*IP";
            // Reads the single character right after the first comma following *IP. For *IP1,3;
            // dotSize becomes 3 and bitPerPix falls back to 1, while *IP1,2; gives 2 for both.
            // int.Parse throws if that byte is not a digit. Like every search loop here, this loop
            // runs at most once because each path breaks.
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search));
            while (dataPosition >= 0)
            {
                search = ",";
                int comma = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition);
                if (comma >= 0)
                {
                    char chbpp = Convert.ToChar(orgFileHeader[comma + 1]);
                    bitPerPix = int.Parse(chbpp.ToString());
                    dotSize = bitPerPix;
                    if (bitPerPix > 2)
                        bitPerPix = 1;
                    break;
                }
                else
                {
                    dataPosition = -1;
                    break;
                }
            }
            // Also covers the case where a tag is found but no comma follows it.
            if (dataPosition < 0) bitPerPix = 1;
            
            //　ドット分類判定
            search = "*WF";
            // Only the last character before the first ';' after *WF is parsed, so *WF2; gives 2
            // and a multi-digit value keeps just its final digit.
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search));
            while (dataPosition >= 0)
            {
                search = ";";
                int semicoron = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition);
                if (semicoron >= 0)
                {
                    char chdot = Convert.ToChar(orgFileHeader[semicoron - 1]);
                    dotFamily = int.Parse(chdot.ToString());
                    break;
                }
                else
                {
                    dataPosition = -1;
                    break;
                }
            }
            if (dataPosition < 0) dotFamily = 1;
            
            //　モデルID判定
            Encoding r_enc = Encoding.ASCII;
            search = "*ID";
            // The value is the raw text between the three-byte tag and the next ';', so *IDAB12;
            // gives AB12; it is empty when either part is missing.
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search));
            while (dataPosition >= 0)
            {
                search = ";";
                int semicoron = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition);
                if (semicoron >= 0)
                {
                    modelID = r_enc.GetString(orgFileHeader, dataPosition + 3, semicoron - dataPosition - 3);
                    break;
                }
                else
                {
                    dataPosition = -1;
                    break;
                }
            }
            if (dataPosition < 0) modelID = "";
            
            //　印刷品位判定
            search = "*PQ";
            // Uses the same extraction as the model ID; printQuality stays empty when the tag or
            // its ';' is missing.
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search));
            while (dataPosition >= 0)
            {
                search = ";";
                int semicoron = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition);
                if (semicoron >= 0)
                {
                    printQuality = r_enc.GetString(orgFileHeader, dataPosition + 3, semicoron - dataPosition - 3);
                    break;
                }
                else
                {
                    dataPosition = -1;
                    break;
                }
            }
            if (dataPosition < 0) printQuality = "";
            
            //　キュア設定
            //　*DN0;：左キュア、*DN1;：右キュア
            search = "*DN";
            // As with the dot family, only the character before ';' is read, so *DN0; gives 0; the
            // default is 1.
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search));
            while (dataPosition >= 0)
            {
                search = ";";
                int semicoron = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition);
                if (semicoron >= 0)
                {
                    char chdir = Convert.ToChar(orgFileHeader[semicoron - 1]);
                    direction = int.Parse(chdir.ToString());
                    break;
                }
                else
                {
                    dataPosition = -1;
                    break;
                }
            }
            if (dataPosition < 0) direction = 1;

            //　ジョブ名判定
            search = "*FN";
            // The slice starts at the tag itself, so token 0 is *FN and is ignored.
            // *FN,job1,user1; gives jobName job1 and userName user1; with fewer tokens the missing
            // names stay null.
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search));
            while (dataPosition >= 0)
            {
                search = ";";
                int semicoron = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition);
                if (semicoron >= 0)
                {
                    string[] tokens = r_enc.GetString(orgFileHeader, dataPosition, semicoron - dataPosition).Split(",");
                    if (tokens.Length > 1) jobName = tokens[1];
                    if (tokens.Length > 2) userName = tokens[2];
                    break;
                }
                else
                {
                    dataPosition = -1;
                    break;
                }
            }
            if (dataPosition < 0)
            {
                jobName = "";
                userName = "";
            }

            //　エフェクトファイル名判定
            search = "*EF";
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search));
            while (dataPosition >= 0)
            {
                search = ";";
                int semicoron = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition);
                if (semicoron >= 0)
                {
                     efPamarm = r_enc.GetString(orgFileHeader, dataPosition + 3, semicoron - dataPosition - 3);
                    break;
                }
                else
                {
                    dataPosition = -1;
                    break;
                }
            }
            if (dataPosition < 0) efPamarm = null;

            //　*FF0; または　*FF;の位置を検索
            int jobSettingPosition;
            // *FF0; is tried before *FF;, and search keeps the string that matched so its length
            // can be used below; jobSettingPosition is -1 when neither appears.
            search = "*FF0;";
            jobSettingPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), 0);
            if (jobSettingPosition < 0)
            {
                search = "*FF;";
                jobSettingPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), 0);
                if (jobSettingPosition < 0)
                {
                    jobSettingPosition = -1;
                }
            }
            if (jobSettingPosition >= 0)
            {
                // The slice runs up to and including the terminator and then drops the first byte.
                // pmCommands is that text with every *PQn; and *EFn; command removed, and it stays
                // null when no terminator is found.
                byte[] cpybuff = new ArraySegment<byte>(orgFileHeader, 0, jobSettingPosition + search.Length).ToArray();
                String workBuff = Encoding.ASCII.GetString(new ArraySegment<byte>(cpybuff, 1, jobSettingPosition + search.Length - 1));
                pmCommands = Regex.Replace(workBuff, @"\*PQ[0-9]+;",string.Empty);
                pmCommands = Regex.Replace(pmCommands, @"\*EF[0-9]+;",string.Empty);
            }

            //　カラーモード判定
            search = "\x1b*r-";
            // The digit just before the first U after ESC*r- becomes colorMode, so ESC*r-4U gives
            // 4.
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), jobSettingPosition);
            while (dataPosition >= 0)
            {
                search = "U";
                int opt_U = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition);
                if (opt_U >= 0)
                {
                    char chdir = Convert.ToChar(orgFileHeader[opt_U - 1]);
                    colorMode = int.Parse(chdir.ToString());;
                    break;
                }
                else
                {
                    dataPosition = -1;
                    break;
                }
            }
            if (dataPosition < 0) colorMode = -1;

            //　画像サイズの検索
            search = "S";
            // Uppercase S is preferred; lowercase s is used only when no S follows the terminator.
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), jobSettingPosition);
            if (dataPosition < 0)
            {
                search = "s";
                dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), jobSettingPosition);
            }

            while (dataPosition >= 0)
            {
                search = "\x1b*r";
                //  dataPositionは常に \x1b*r指定の末尾（[0-9]+s/Sの直前）を指しているので
                int opt_s = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition - 10);
                if (opt_s >= 0 && dataPosition >= opt_s + search.Length)
                {
                    byte[] valuebytes = new byte[dataPosition - opt_s - search.Length];
                    Array.Copy(orgFileHeader, opt_s + search.Length, valuebytes, 0, valuebytes.Length);

                    // Example: ESC*r2560S with bitPerPix 2 gives a width of 1280; int.Parse throws
                    // on a non-numeric slice.
                    orgFileImageSize.Width = int.Parse(Encoding.ASCII.GetString(valuebytes)) / (int)(bitPerPix ?? 1);
                }
                else
                {
                    // 画像サイズの指定でない S/s なら次を探す
                    dataPosition = Program.ByteSearch(orgFileHeader, new byte[] { orgFileHeader[dataPosition] }, dataPosition + 1);
                    continue;
                }
                break;
            }

            // Without a width, compression, height and raster start keep their defaults.
            if (dataPosition < 0) return;

            // 圧縮フラグの検索
            compressMode = 0;
            search = "M";
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), jobSettingPosition);
            // M characters not preceded by a digit are skipped; the lowercase m fallback has no
            // such check.
            while(dataPosition > 0 && !(orgFileHeader[dataPosition-1] >= '0' && orgFileHeader[dataPosition-1] <= '9'))
            {
                dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition+1);
            }
            if (dataPosition < 0)
            {
                search = "m";
                dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), jobSettingPosition);
            }
            while (dataPosition >= 0)
            {
                search = "\x1b*b";
                // dataPositionは常に \x1b*b指定の末尾（[0-9]+m/Mの直前）を指しているので
                int opt_b = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition - 5);
                if (opt_b >= 0 && dataPosition >= opt_b + search.Length)
                {
                    byte[] valuebytes = new byte[dataPosition - opt_b - search.Length];
                    Array.Copy(orgFileHeader, opt_b + search.Length, valuebytes, 0, valuebytes.Length);
                    compressMode = int.Parse(Encoding.ASCII.GetString(valuebytes));
                }
                else
                {
                    dataPosition = -1;
                    break;
                }
                break;
            }

            //　ファイルのIMAGE SIZEが0の時は、印字モードで画素数を補完する
            if (orgFileImageSize.Height == 0)
            {
                // Height is set nowhere else, so this runs whenever a width was found. It mirrors
                // the width search with T/t and a ten-byte window, so ESC*r1200T gives 1200, but
                // it stops at the first candidate instead of trying later ones.
                search = "T";
                dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), jobSettingPosition);
                while (dataPosition > 0 && !(orgFileHeader[dataPosition - 1] >= '0' && orgFileHeader[dataPosition - 1] <= '9'))
                {
                    dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition+1);
                }
                if (dataPosition < 0)
                {
                    search = "t";
                    dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), jobSettingPosition);
                }
                while (dataPosition >= 0)
                {
                    search = "\x1b*r";
                    // dataPositionは常に \x1b*r指定の末尾（[0-9]+T/tの直前）を指しているので
                    int opt_b = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), dataPosition - 10);
                    if (opt_b >= 0 && dataPosition >= opt_b + search.Length)
                    {
                        byte[] valuebytes = new byte[dataPosition - opt_b - search.Length];
                        Array.Copy(orgFileHeader, opt_b + search.Length, valuebytes, 0, valuebytes.Length);
                        orgFileImageSize.Height = int.Parse(Encoding.ASCII.GetString(valuebytes));
                    }
                    else
                    {
                        dataPosition = -1;
                        break;
                    }
                    break;
                }
            }

            //　印字モード設定後の「\x1B*r0A」を探して、その直後をラスターデータの開始位置とする
            search = "\x1b*r0A";
            // startRasterData ends up just past the five-byte ESC*r0A sequence, or -1 when that
            // sequence does not follow the terminator.
            dataPosition = Program.ByteSearch(orgFileHeader, Encoding.ASCII.GetBytes(search), jobSettingPosition);
            while (dataPosition >= 0)
            {
                startRasterData = dataPosition + Encoding.ASCII.GetBytes(search).Length;
                break;
            }
            if (dataPosition < 0) startRasterData = -1;
        }
    }
}
