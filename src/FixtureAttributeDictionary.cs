/*
 * Loads fixture attribute definitions from an XML file in the application base directory into one
 * shared dictionary, which getStaticDictionary creates and initializes on first use. Each
 * non-comment child of the root element supplies the name and chineseName. Its first child
 * supplies the attribute, feature and preset values. search returns copyAll results of stored
 * entries and falls back to the "Control" entry for unknown names. The preset and feature lists
 * are built once from those lookups and then cached.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;

namespace SybeFen
{
    class FixtureAttributeDictionary
    {
        /// <summary>
        /// Maps each entry's ATTRNAME to its FixtureAttribute, while search looks up the
        /// upper-cased name, so a key is found only if it matches that form.
        /// </summary>
        Hashtable dictionary;

        /// <summary>
        /// Holds ATTRNAME values in file order, and is what the preset and feature lists iterate
        /// over.
        /// </summary>
        IList _list;

        public IList attributeList()
        {
            return _list;
        }
        private static FixtureAttributeDictionary _mySelf;//字典实例
        private static IList _presets;
        private static IList _features;
        private static string dictFile = System.AppDomain.CurrentDomain.BaseDirectory + "\\BELVOVIADictionary.xml";
        /// <summary>
        /// 获取属性字典静态实例。
        /// </summary>
        public static FixtureAttributeDictionary getStaticDictionary()
        {
            // The instance is stored before initialize runs, and the Result is discarded, so after
            // a failed load the partly filled dictionary is kept and never reloaded.
            if (_mySelf == null)
            {
                _mySelf = new FixtureAttributeDictionary();
                _mySelf.initialize();
            }
            return _mySelf;
        }
        public static IList getPresetsList()
        {
            if (_presets == null)
            {

                _presets = new List<string>();
                FixtureAttributeDictionary dict = getStaticDictionary();
                foreach (string attributeName in dict.attributeList())
                {
                    FixtureAttribute attr = dict.search(attributeName);
                    // Values are compared after ToUpper, so "Dim" and "DIM" count as one preset.
                    if (!_presets.Contains(attr.preset.ToUpper()))
                    {
                        _presets.Add(attr.preset.ToUpper());
                    }
                }
            }
            return _presets;
        }
        public static IList getFeaturesList()
        {
            if (_features == null)
            {

                _features = new List<string>();
                FixtureAttributeDictionary dict = getStaticDictionary();
                foreach (string attributeName in dict.attributeList())
                {
                    FixtureAttribute attr = dict.search(attributeName);
                    if (!_features.Contains(attr.feature.ToUpper()))
                    {
                        _features.Add(attr.feature.ToUpper());
                    }
                }
            }
            return _features;
        }


        public FixtureAttribute search(string attrName)
        {
            FixtureAttribute attr = null;
            FixtureAttribute back = (FixtureAttribute)dictionary[attrName.ToUpper()];
            if (back == null)
            {
                // An unknown name such as "xyz" gets a copy of the CONTROL entry with attrName set
                // to "xyz", while with no CONTROL entry a new Control attribute is returned
                // without the requested name.
                back = (FixtureAttribute)dictionary["Control".ToUpper()];
                if (back == null)
                    return new FixtureAttribute("Control", "Control", "Control");
                attr = back.copyAll();
                attr.attrName = attrName;
            }
            else
            {
                attr = back.copyAll();
            }


            return attr;


        }
        public Result initialize()
        {
            Result result = new Result();
            XmlTextReader belvoviaReader = null;
            try
            {
                dictionary = new Hashtable();
                _list = new ArrayList();
                //用XmlReader读取XML文档。
                belvoviaReader = new XmlTextReader(dictFile);
                // Keeps the reader from resolving external resources, such as a DTD that the file
                // refers to.
                belvoviaReader.XmlResolver = null;
                //读到根节点
                if (!belvoviaReader.IsStartElement())
                    belvoviaReader.ReadStartElement();
                XmlDocument belvoviaXmlDoc = new XmlDocument();//创建XML文档对象
                // Captures the whole root element as markup, which is then parsed into a DOM.
                String belvoviaXmlStr = belvoviaReader.ReadOuterXml();
                if (belvoviaXmlStr != null)
                {

                    //载入到XMLDocument里面
                    belvoviaXmlDoc.LoadXml(belvoviaXmlStr);
                    belvoviaReader.Close();
                    XmlNode belvoviaFormNode = belvoviaXmlDoc.FirstChild;
                    foreach (XmlNode childNode in belvoviaFormNode.ChildNodes)
                    {
                        //跳过注释节点。
                        if (childNode.NodeType == XmlNodeType.Comment)
                        {
                            continue;
                        }
                        FixtureAttribute attr = createAttribute(childNode.FirstChild);
                        attr.chineseName = childNode.Attributes["chineseName"].Value;
                        attr.originalName = childNode.Attributes["name"].Value;
                        // Hashtable.Add throws on a repeated ATTRNAME, and the catch below then
                        // ends loading, leaving the earlier entries in place.
                        dictionary.Add(attr.ATTRNAME, attr);
                        _list.Add(attr.ATTRNAME);
                    }

                }
                result.rstInfo = "初始化字典成功。";

            }
            catch (Exception ex)
            {
                // A missing file, malformed XML or a node lacking a required attribute all land
                // here as a message rather than a thrown exception.
                result.rstInfo = "初始化字典发生错误：" + ex.Message;
            }
            finally
            {
                if (belvoviaReader != null)
                    belvoviaReader.Close();
            }
            return result;
        }

        private FixtureAttribute createAttribute(XmlNode belvoviaNode)
        {
            String attribute = belvoviaNode.Attributes["attribute"].Value;
            String feature = belvoviaNode.Attributes["feature"].Value;
            String preset = belvoviaNode.Attributes["preset"].Value;
            return new FixtureAttribute(attribute, feature, preset);
        }
    }
}
