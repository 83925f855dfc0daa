/*
 * Parses a line-oriented text fixture description into a FixtureInfo in one pass. A DEVICE line
 * sets the mode and a NAME line sets the maker and model. Lines between a DMX header and an END or
 * TEXT line each describe one channel, and a RANGE block lists value ranges for an attribute
 * already read. Channel symbols are resolved through the shared attribute dictionary, and a coarse
 * row and its fine row merge into one attribute. Lines starting with a semicolon are skipped, and
 * any failure is rethrown with the last line read appended.
 */
#region Using Directives

using System;
using System.Collections;
using System.IO;

#endregion

namespace SybeFen
{
    class Convertor
    {
        /// <summary>
        /// Shared dictionary used to map channel symbols to known attributes.
        /// </summary>
        private FixtureAttributeDictionary dictionary = null;

        public Convertor()
        {
            dictionary = FixtureAttributeDictionary.getStaticDictionary();
        }

        /// <summary>
        /// 执行转换，读取源文件并生成灯具信息。
        /// </summary>
        /// <param name="srcFile"></param>
        public FixtureInfo doConversion(string srcFile)
        {
            FixtureInfo info = new FixtureInfo();
            // Beam type defaults to Spot. Nothing in the source file changes it.
            info.beamType = "Spot";
            string line = "";

            try
            {
                using (StreamReader sr = File.OpenText(srcFile))
                {
                    line = "";
                    bool startRecord = false;

                    //处理每一行
                    while ((line = sr.ReadLine()) != null)
                    {


                        if (line.StartsWith(";")) continue;
                        {
                            //型号名称
                            if (line.StartsWith("DEVICE "))
                            {
                                // Slots the line does not reach stay null.
                                string[] values = readSpaceValues(line, 8);
                                // With an eighth token, the mode joins tokens 5 and 7; otherwise
                                // it joins tokens 2 and 4. A missing token concatenates as empty.
                                if (values[7] != null)
                                    info.Mode = values[5] + values[7];
                                else
                                    info.Mode = values[2] + values[4];

                            }
                            //厂家名称
                            if (line.StartsWith("NAME "))
                            {
                                // Quoted fields keep their spaces, so NAME "Maker A" "Model B"
                                // gives maker Maker A and model Model B. The short names start
                                // equal to the full ones.
                                string[] values = readSpaceValues(line, 3);
                                info.manufacture = values[1];
                                info.shortManu = info.manufacture;
                                info.name = values[2];
                                info.shortName = info.name;
                            }
                            //参数定义区域的开始。
                            if (line.StartsWith("DMX"))
                            {
                                startRecord = true;
                                // The header line itself is not a channel row.
                                continue;
                            }

                            //通道特征取值范围定义
                            if (line.StartsWith("RANGE "))
                            {
                                // The name is the text after the first semicolon, upper-cased to
                                // match the keys addAttribute stores. Without a semicolon, the
                                // whole line is used.
                                string attrName = line.Substring(line.IndexOf(";") + 1).Trim().ToUpper();
                                //读取接下来的值表
                                ArrayList list = new ArrayList();
                                // Reads lines until REND, or the end of the file, so this block
                                // consumes the whole table.
                                while ((line = sr.ReadLine()) != null)
                                {
                                    if (line.StartsWith("REND")) break;
                                    if (line.StartsWith(";")) continue;

                                    ChannelSet cs = new ChannelSet();
                                    // Columns are fixed-width: characters 0 to 3 hold the start, 4
                                    // to 7 the end, and the name runs from index 10. A shorter
                                    // line throws and is reported through the outer catch.
                                    cs.from_dmx  = line.Substring(0, 4).Trim();
                                    cs.to_dmx = line.Substring(4, 4).Trim();
                                    cs.name = line.Substring(10, line.Length - 10);
                                    // The name ends at its first quote, unless the quote is the
                                    // first character.
                                    if (cs.name.IndexOf("\"") > 0) cs.name = cs.name.Substring(0, cs.name.IndexOf("\"")).Trim();
                                    cs.name = cs.name.Replace("%3d.%d%%", "3d.d");
                                    cs.name = cs.name.Replace("%3d%%", "").Trim();
                                    list.Add(cs);
                                }

                                //添加属性值表
                                FixtureAttribute attr = (FixtureAttribute)info.attributes[attrName];
                                // A range for an attribute not yet read from the DMX section is
                                // discarded.
                                if (attr != null)
                                {
                                    attr.channelSets = FixtureInfo.buildChannelSets(list);
                                }
                                // The file ended inside the table, so parsing stops here instead
                                // of testing a null line below.
                                if (line == null) break;
                            }


                            //记录结束
                            if (line.StartsWith("END") || line.StartsWith("TEXT"))
                                startRecord = false;
                            //描述
                            if (startRecord && line.Trim().Length > 0)
                            {
                                // Channel rows use token 3 as the DMX number, 8 as the symbol, 9
                                // as the default and 10 as the highlight.
                                string[] values = readSpaceValues(line, 12);
                                string symbol = values[8];
                                string attrName = symbol;
                                bool isFine = false;
                                // A Low suffix (case-sensitive) or a fine suffix (any case) marks
                                // the fine half. For example, PanLow and PanFine both become PAN
                                // with isFine true.
                                if (symbol.EndsWith("Low"))
                                {
                                    attrName = symbol.Substring(0, symbol.Length - 3).Trim();
                                    isFine = true;

                                }
                                else if (symbol.ToLower().EndsWith("fine"))
                                {
                                    attrName = symbol.Substring(0, symbol.Length - 4).Trim();
                                    isFine = true;
                                }
                                attrName = attrName.ToUpper();
                                //判断是否已经存在，如果已经存在表明这是个Fine属性。
                                bool exist = true;
                                // Lookup order: first this fixture by the stripped name, then the
                                // dictionary. If the dictionary's attrName is already present,
                                // that entry is reused; otherwise the dictionary result is added
                                // as new.
                                FixtureAttribute attr = (FixtureAttribute)info.attributes[attrName];
                                if (attr == null)
                                {
                                    //尝试是否存在于系统中
                                    FixtureAttribute attrb = dictionary.search(attrName);
                                    if (info.attributes.Count > 0 && info.attributes.ContainsKey(attrb.attrName))
                                    {
                                        attr = (FixtureAttribute)info.attributes[attrb.attrName];
                                        exist = true;
                                    }
                                    else
                                    {
                                        attr = attrb;
                                        exist = false;
                                    }

                                }

                                // The same attribute object gets the coarse number from one row
                                // and the fine number from the other.
                                int dmxChannel = int.Parse(values[3]);
                                attr.setDMX(dmxChannel, isFine);

                                //默认值与high Light 值
                                int def = int.Parse(values[9]);
                                // A default of -1, or any DIMMER channel, is stored as 0, which
                                // toXML then omits.
                                if (def == -1 || attr.feature.Equals("DIMMER"))
                                    def = 0;
                                int hl = int.Parse(values[10]);
                                // A fine row keeps the default and highlight its coarse row set.
                                if (!(exist && isFine))
                                {
                                    attr.DefValue = def;
                                    attr.HLValue = hl;
                                }

                                if (!exist)
                                    info.addAttribute(attr);


                            }
                        }
                    }
                }
                return info;
            }
            catch (Exception ex)
            {
                // The message gains the last line read, which is the line being parsed when the
                // failure happened.
                throw new Exception(ex.Message + "\n 错误行：" + line);
            }
        }
        /// <summary>
        /// 读取一行数据，对其进行处理，以空格、TAB为分割符，返回分割的子字符串数组。
        /// </summary>
        /// <param name="s"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private string[] readSpaceValues(string s, int length)
        {
            // Splits on spaces and tabs outside double quotes, dropping the quotes and empty
            // tokens, so an empty quoted field shifts later tokens left. At most length tokens are
            // kept. For example, a b "c d" with length 2 gives a and b.
            string[] cols = new string[length];
            char[] chs = s.ToCharArray();
            string val = "";
            int index = 0;
            bool skip = false;
            foreach (char ch in chs)
            {
                if (index > length - 1) break;

                if (ch == '\"')
                    skip = !skip;
                else if ((ch == ' ' || ch == '\t') && !skip)
                {
                    if (val.Length > 0) cols[index++] = val;
                    val = "";
                }
                else val += ch;


            }

            // The last token has no trailing separator, so it is stored here if a slot remains.
            if (val.Length > 0 && index < length) cols[index++] = val;

            return cols;

        }
    }
}
