/*
 * Holds one fixture's identity and its channel attributes, and converts them to and from an XML
 * fixture-type document. Attributes live in a Hashtable keyed by upper-cased name, and
 * addAttribute merges a repeated name into the first entry by DMX numbers. Convertor and
 * readFromXMLFile fill the object; toXML, writeToXMLFile and extendAttributes read it. toXML and
 * extendAttributes both start with mergeInvalidFineAttribute, which folds fine-only entries into
 * their partners and removes them, so both calls change the table. toXML also needs the list that
 * this step rebuilds.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;

#endregion

namespace SybeFen
{
    class FixtureInfo
    {
        public string name;
        public string shortName;
        public string manufacture;
        public string shortManu;
        public string beamType;

        /// <summary>
        /// Keyed by attrName upper-cased, with FixtureAttribute values.
        /// </summary>
        public Hashtable attributes;
        /// <summary>
        /// Filled only by mergeInvalidFineAttribute with the entries it keeps. toXML sorts and
        /// writes it.
        /// </summary>
        private ArrayList sortableList;
        private string mode;

        public FixtureInfo()
        {
            attributes = new Hashtable();
        }

        public string Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public void addAttribute(FixtureAttribute attribute)
        {

            // For an existing name, only the incoming DMX numbers above 0 are passed to the stored
            // attribute's setDMX, and the incoming object's other settings are dropped. For
            // example, stored PAN with coarse 1 plus incoming PAN with fine 2 gives one PAN with
            // both numbers.
            if (attributes.ContainsKey(attribute.attrName.ToUpper()))
            {
                FixtureAttribute attr = (FixtureAttribute)attributes[attribute.attrName.ToUpper()];

                if (attribute.Fine > 0) attr.setDMX(attribute.Fine, true);
                if (attribute.Coarse > 0) attr.setDMX(attribute.Coarse, false);
            }
            else
            {
                attributes.Add(attribute.attrName.ToUpper(), attribute);

            }
        }

        public void removeAllAttributes()
        {
            // The table is also replaced, so code still holding the old one sees it empty.
            attributes.Clear();
            attributes = new Hashtable();
        }

        public bool checkExist(FixtureAttribute attribute)
        {
            // The same name with a different fine channel counts as not existing.
            if (attributes.ContainsKey(attribute.attrName.ToUpper()))
            {
                //存在属性，检查细分参数，如果细分相同，则为相同的属性。不存在为不同属性
                FixtureAttribute fa = (FixtureAttribute)attributes[attribute.attrName.ToUpper()];
                return fa.Fine == attribute.Fine;
            }
            else
                return false;

        }

        /// <summary>
        /// 合并，清理掉粗调为零、细调不为零的属性
        /// </summary>
        private void mergeInvalidFineAttribute()
        {
            // Keys to remove are gathered first and removed after the loop, because a Hashtable
            // cannot change while its keys are enumerated.
            ArrayList list = new ArrayList();
            sortableList = new ArrayList();
            foreach (string key in attributes.Keys)
            {
                FixtureAttribute attr = (FixtureAttribute)attributes[key];
                // A fine-only entry gives its fine channel to every other entry whose name starts
                // with its name and has no fine yet, then it is removed. For example, fine-only
                // ZOOM with fine 6 and ZOOMX with coarse 5 leave ZOOMX with coarse 5 and fine 6.
                // Without such a partner, the fine channel is lost. Every entry that is not
                // fine-only goes to sortableList.
                if (attr.Fine > 0 && attr.Coarse == 0)
                {
                    //搜索出所有FineX的粗调属性XFineX/Coarse等
                    foreach (string keyinner in attributes.Keys)
                    {
                        FixtureAttribute inner = (FixtureAttribute)attributes[keyinner];
                        if (!inner.attrName.Equals(attr.attrName) && inner.attrName.StartsWith(attr.attrName) && inner.Fine <= 0)
                        {
                            inner.setDMX(attr.Fine, true);
                        }
                    }

                    list.Add(key);

                }
                else
                    sortableList.Add(attr);

            }

            foreach (string key in list)
                attributes.Remove(key);
        }

        public XmlDocument toXML(bool isNewVersion)
        {
            // Must run first, because it rebuilds sortableList, which the channel loop below
            // reads.
            mergeInvalidFineAttribute();
            XmlDocument doc = new XmlDocument();

            //声明
            XmlDeclaration declare = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(declare);

            //根节点
            XmlElement ndRoot = doc.CreateElement(isNewVersion ? "ldsS" : "MA");
            // The root name depends on isNewVersion. The version attributes are the same for both.
            ndRoot.SetAttribute("major_vers", "2");
            ndRoot.SetAttribute("minor_vers", "0");
            ndRoot.SetAttribute("stream_vers", "0");

            //属性节点
            XmlElement ndAttrib = doc.CreateElement("FixtureType");
            ndAttrib.SetAttribute("name", name);
            ndAttrib.SetAttribute("mode", Mode);


            XmlElement ndShortName = doc.CreateElement("short_name");
            ndShortName.InnerText = shortName;
            ndAttrib.AppendChild(ndShortName);

            XmlElement ndManu = doc.CreateElement("manufacturer");
            ndManu.InnerText = manufacture;
            ndAttrib.AppendChild(ndManu);

            XmlElement ndShortManu = doc.CreateElement("short_manufacturer");
            ndShortManu.InnerText = shortManu;
            ndAttrib.AppendChild(ndShortManu);

            XmlElement ndNote = doc.CreateElement("notes");
            ndNote.InnerText = "Created By BELVOVIA Lighting LTD";
            ndAttrib.AppendChild(ndNote);

            XmlElement ndRevision = doc.CreateElement("revision");
            // The notes and revision text are fixed strings. The revision date is today's short
            // date in the current culture.
            ndRevision.SetAttribute("date", DateTime.Now.ToShortDateString());
            ndRevision.SetAttribute("text", "Generated with the Software developped by BELVOVIA.");
            ndAttrib.AppendChild(ndRevision);

            //Modules
            XmlElement ndModules = doc.CreateElement("Modules");
            //module
            XmlElement ndModule = doc.CreateElement("Module");
            // All channels go into a single module with fixed class and beam values. Only beamtype
            // comes from the object.
            ndModule.SetAttribute("name", "Main Module");
            ndModule.SetAttribute("class", "Headmover");
            ndModule.SetAttribute("beamtype", beamType);
            ndModule.SetAttribute("beam_angle", "1.00");
            ndModule.SetAttribute("beam_intensity", "3000.00");

            //排序
            int index = 1;
            // Sorting uses the attributes' own comparison. index then numbers the channels from 1
            // in that order.
            sortableList.Sort();
            foreach(FixtureAttribute attr in sortableList)
            {
                XmlElement ndChannelType = doc.CreateElement("ChannelType");
                ndChannelType.SetAttribute("index", index.ToString());
                ndChannelType.SetAttribute("attribute", attr.attrName);
                ndChannelType.SetAttribute("feature", attr.feature);
                ndChannelType.SetAttribute("preset", attr.preset);

                // Coarse is always written. Fine, highlight and default are written only when
                // above 0, so 0 means absent.
                ndChannelType.SetAttribute("coarse", attr.Coarse.ToString());

                if (attr.Fine > 0)
                    ndChannelType.SetAttribute("fine", attr.Fine.ToString());

                // The highlight uses two decimals, so 100 becomes 100.00.
                if (attr.HLValue > 0)
                    ndChannelType.SetAttribute("highlight_value", attr.HLValue.ToString("f2"));

                if (attr.DefValue > 0)
                {
                    // The stored default on a 0 to 255 scale is rescaled to 0 to MaxDMX. For
                    // example, 127 with MaxDMX 65535 gives 127 × 257 = 32639.
                    double def = attr.DefValue * attr.MaxDMX / 255.0;
                    ndChannelType.SetAttribute("default", def.ToString());
                }

                // Color-mix channels are tagged with mode COLOR1.
                if (attr.isColorMix)
                {
                    ndChannelType.SetAttribute("mode", "COLOR1");
                    
                }

                if (attr.isInvert)
                {
                    ndChannelType.SetAttribute("invert", "true");
                }

                //ChannelFunction
                XmlElement ndFunc = doc.CreateElement("ChannelFunction");
                // Each channel gets one ChannelFunction spanning 0 to 100 over DMX 0 to MaxDMX.
                // Physical limits are added only when set.
                ndFunc.SetAttribute("name", attr.attrName);
                ndFunc.SetAttribute("attribute", attr.attrName);
                ndFunc.SetAttribute("feature", attr.feature);
                ndFunc.SetAttribute("preset", attr.preset);
                ndFunc.SetAttribute("subattribute", attr.attrName);
                ndFunc.SetAttribute("from", "0");
                ndFunc.SetAttribute("to", "100");
                ndFunc.SetAttribute("min_dmx", "0");
                ndFunc.SetAttribute("max_dmx", attr.MaxDMX.ToString());
                if (attr.PhysFrom != null)
                {
                    ndFunc.SetAttribute("physfrom", attr.PhysFrom);
                }
                if (attr.PhysTo != null)
                {
                    ndFunc.SetAttribute("physto", attr.PhysTo);
                }

                //ChannelSet
                if (attr.channelSets != null && attr.channelSets.Rows.Count > 0)
                {
                    foreach (DataRow row in attr.channelSets.Rows)
                    {
                        XmlElement ndSet = doc.CreateElement("ChannelSet");
                        // Columns are read by position, matching the order buildChannelSets
                        // creates: start, end, name.
                        ndSet.SetAttribute("name", row[2].ToString());
                        ndSet.SetAttribute("from_dmx", row[0].ToString());
                        ndSet.SetAttribute("to_dmx", row[1].ToString());

                        ndFunc.AppendChild(ndSet);

                    }

                }

                ndChannelType.AppendChild(ndFunc);



                //增加
                ndModule.AppendChild(ndChannelType);

                index++;

            }

            ndModules.AppendChild(ndModule);

            ndAttrib.AppendChild(ndModules);



            ndRoot.AppendChild(ndAttrib);
            // The root is attached last, after the declaration that was appended first.
            doc.AppendChild(ndRoot);



            return doc;




        }

        public void writeToXMLFile(string xmlFileName, bool isNewVersion)
        {

            try
            {
                XmlWriterSettings xmlSetting = new XmlWriterSettings();
                // Output is indented UTF-8, and any exception reaches the caller.
                xmlSetting.Indent = true;
                xmlSetting.Encoding = Encoding.UTF8;
                // Create opens the target path, replacing an existing file.
                XmlWriter writer = XmlWriter.Create(xmlFileName, xmlSetting);

                XmlDocument doc = toXML(isNewVersion);
                doc.WriteTo(writer);

                writer.Flush();
                writer.Close();
            }
            catch (Exception ex)
            {
                throw ex;

            }
        }

        /// <summary>
        /// 通过读取XML文件初始化对象值。
        /// </summary>
        /// <param name="xmlFileName"></param>
        public void readFromXMLFile(string xmlFileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(xmlFileName);

            // Expects the declaration first and the root right after it. The root's children are
            // scanned for FixtureType, ignoring case.
            XmlNode root = doc.FirstChild.NextSibling;
            XmlNode nd = root.FirstChild;
            while (!nd.Name.ToLower().Equals("FixtureType".ToLower()))
                nd = nd.NextSibling;
            //属性值
            mode = nodeAttributeValue(nd, "mode");
            // The short_manufacturer text below goes into manufacture, while shortManu and
            // shortName are left unset.
            name = nodeAttributeValue(nd, "name");
            
        
           
            //单个属性 
            foreach (XmlNode ndInfo in nd.ChildNodes)
            {
                //短厂家
                if (ndInfo.Name.ToLower().Equals("short_manufacturer")) manufacture = nodeAttributeValue(ndInfo, null);

                //短型号名
                if (ndInfo.Name.ToLower().Equals("short_name"))
                {
                    // The short name fills the mode only when FixtureType had no mode attribute.
                    if (mode.Equals("")) mode = nodeAttributeValue(ndInfo, null);
                }

                //模块参数
                if (ndInfo.Name.ToLower().Equals("modules"))
                {
                    // Only the first non-comment child of Modules is read as the module.
                    XmlNode ndModule = firstChildWithoutComment(ndInfo);
                    if (ndModule == null) continue;
                    beamType = nodeAttributeValue(ndModule, "beamtype");

                    //模块的子属性
                    foreach (XmlNode ndChannelType in ndModule.ChildNodes)
                    {
                        // Children other than ChannelType, such as comments, are skipped.
                        if (!ndChannelType.Name.ToLower().Equals("ChannelType".ToLower())) continue;

                        //具体的属性
                        FixtureAttribute attr = new FixtureAttribute();

                        attr.attrName = nodeAttributeValue(ndChannelType, "attribute");
                        attr.preset = nodeAttributeValue(ndChannelType, "preset");
                        attr.feature = nodeAttributeValue(ndChannelType, "feature");
                        string invert = nodeAttributeValue(ndChannelType, "invert");
                        // Only the exact lower-case text true sets invert.
                        if (invert != null && invert.Equals("true"))
                            attr.isInvert = true;

                        string val = nodeAttributeValue(ndChannelType, "coarse");
                        // A missing coarse number becomes 99.
                        if (val.Length > 0)
                            attr.setDMX(int.Parse(val), false);
                        else
                            attr.setDMX(99, false);

                        val = nodeAttributeValue(ndChannelType, "fine");
                        if (val.Length > 0)
                            attr.setDMX(int.Parse(val), true);

                        val = nodeAttributeValue(ndChannelType, "highlight_value");
                        if (val.Length > 0)
                            attr.HLValue = double.Parse(val);

                        // The file holds the default on the channel's 0–MaxDMX range; toXML scales it
                        // up from 0–255, so it is scaled back here.
                        val = nodeAttributeValue(ndChannelType, "default");
                        if (val.Length > 0)
                            attr.DefValue = double.Parse(val) * 255.0 / attr.MaxDMX;

                        //ChannelFunction子属性
                        if (ndChannelType.FirstChild != null)
                        {
                            // Only the first non-comment child is read as the ChannelFunction.
                            // Each of its child nodes becomes one value range, in document order.
                            XmlNode ndFunc = firstChildWithoutComment(ndChannelType);
                            if (ndFunc.ChildNodes != null && ndFunc.ChildNodes.Count > 0)
                            {
                                ArrayList chsetList = new ArrayList();
                                foreach (XmlNode chSetNode in ndFunc.ChildNodes)
                                {
                                    ChannelSet chset = new ChannelSet();
                                    chset.from_dmx = nodeAttributeValue(chSetNode, "from_dmx");
                                    chset.to_dmx = nodeAttributeValue(chSetNode, "to_dmx");
                                    chset.name = nodeAttributeValue(chSetNode, "name");
                                    chsetList.Add(chset);

                                }
                                attr.channelSets = buildChannelSets(chsetList);

                            }
                        }

                        // Goes through addAttribute, so a repeated attribute name merges its DMX
                        // numbers into the first entry.
                        addAttribute(attr);

                    }

                }
            }

        }

        /// <summary>
        /// 将DMX通道设置列表转换为数据集
        /// </summary>
        /// <param name="chsetList"></param>
        /// <returns></returns>
        public static DataTable buildChannelSets(ArrayList chsetList)
        {
            // Three string columns hold start, end and name. toXML and the callers read them by
            // position.
            DataTable tb = new DataTable();

            DataColumn c1 = new DataColumn("DMX值从", typeof(string));
            tb.Columns.Add(c1);
            c1.Caption = "DMX值从";

            c1 = new DataColumn("DMX值到", typeof(string));
            tb.Columns.Add(c1);
            c1.Caption = "DMX值到";

            c1 = new DataColumn("含义", typeof(string));
            tb.Columns.Add(c1);
            c1.Caption = "含义";

            foreach (ChannelSet chset in chsetList)
            {
                DataRow row = tb.NewRow();
                row[0] = chset.from_dmx;
                row[1] = chset.to_dmx;
                row[2] = chset.name;
                tb.Rows.Add(row);

            }

            // AcceptChanges marks the rows unchanged. The caller gets a copy, so each call returns
            // a separate table.
            tb.AcceptChanges();

            return tb.Copy();

        }



        //工具函数
        //构建头元素属性值
        private string nodeAttributeValue(XmlNode node, string attrName)
        {
            try
            {
                // With a null attrName, the node's text is returned. A missing attribute throws
                // inside the try and yields an empty string, so callers can test Length instead of
                // null.
                if (attrName != null)
                    return node.Attributes[attrName].Value;
                else
                    return node.InnerText;
            }
            catch (Exception)
            {
                return "";
            }
        }

        private XmlNode firstChildWithoutComment(XmlNode node)
        {
            // Comment nodes before the first real child are skipped.
            XmlNode child = node.FirstChild;
            while (child.NodeType == XmlNodeType.Comment)
                child = child.NextSibling;
            return child;
        }

        /// <summary>
        /// 从细调的属性特征值，生成粗调本身的属性特征值，数目和细调属性一致。去掉参数为0的属性，输出为列表
        /// </summary>
        /// <returns></returns>
        public ArrayList extendAttributes()
        {
            // Runs the merge first, so fine-only entries are folded into their partners and
            // removed from attributes.
            mergeInvalidFineAttribute();
            ArrayList list = new ArrayList();

            foreach (FixtureAttribute attr in attributes.Values)
            {
                // Each attribute yields a coarse-only entry, plus a fine-only entry when it has a
                // fine channel. For example, coarse 3 and fine 4 give (3, 0) and (0, 4). The order
                // follows the Hashtable, not the sort.
                FixtureAttribute copy = attr.copyAll();
                copy.setDMX(attr.Coarse, false);
                copy.setDMX(0, true);
                list.Add(copy);
                if (attr.Fine > 0)
                {
                    copy = attr.copy();
                    copy.setDMX(0, false);
                    copy.setDMX(attr.Fine, true);
                    list.Add(copy);
                }


            }
            return list;

        }






    }
}
