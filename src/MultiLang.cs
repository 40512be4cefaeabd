/*
 * Loads translated UI strings from XML language files, either embedded in an assembly or found in
 * a lang folder beside the executable, and looks them up by tag. Init must run first: it reads the
 * list of embedded files and scans the folder, building langList with the embedded entries ahead
 * of the folder ones. SetLanguage then picks an entry, and LoadLang fills Items, an array sorted
 * by tag. LangItem binary-searches that array, so it returns empty strings until a language has
 * been set. All state is static and shared by the whole application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;

namespace ZalviMex
{
    public static class MultiLang
    {
        /// <summary>
        /// One translated string: the XML element name is the tag and its inner text is the value.
        /// CompareTo orders by tag, so Array.Sort and Array.BinarySearch agree on the order.
        /// </summary>
        private class langItem : System.IComparable
        {
            public string tag;
            public string tag_value;
            public int CompareTo(Object obj)
            {
                langItem ci = (langItem)obj;
                return tag.CompareTo(ci.tag);
            }
        }
    public class TagComparer : IComparer {
        int IComparer.Compare(Object x, Object y) {
            langItem item1 = (langItem)x;
            langItem item2 = (langItem)y;

            return item1.tag.CompareTo(item2.tag);
        }
    }

        /// <summary>
        /// One selectable language. Location 0 means fullFileName is a manifest resource name;
        /// Location 1 means it is a file path.
        /// </summary>
        private class langs
        {
            public int Location;
            public string language;
            public string fullFileName;
        }

        private static langItem[] Items;
        private static langs[] langList;
        private static int itemsCount;
        /// <summary>
        /// Index into langList of the loaded language, or -1 when none is loaded.
        /// </summary>
        private static int currentLanguage;
        private static Assembly myAssembly;

        /// <summary>
        /// Returns the translated text for tag, or an empty string when no language is loaded or
        /// the tag is absent. If a file repeats a tag, the search may return any one of the copies.
        /// </summary>
        public static string LangItem(string tag)
        {
            int num;
            langItem Item;

            Item = new langItem();
            Item.tag = tag;
            if ((Items == null) || (Items.Length == 0))
                return "";
            // Only correct because Items was sorted with this same CompareTo; a miss gives a
            // negative index.
            num = Array.BinarySearch(Items, 0, Items.Length, Item);
            if (num >= 0)
            {
                return Items[num].tag_value;
            }
            else
                return "";
        }

        /// <summary>
        /// LanguageFileID filters folder files by their appl attribute, NMSpace prefixes every
        /// embedded resource name, and ma is kept for later resource loads in LoadLang. Any
        /// exception outside the per-file handlers is shown in a message box and ends Init early.
        /// </summary>
        public static void Init(string LanguageFileID, string NMSpace, Assembly ma)
        {
            myAssembly = ma;
            try
            {
                XmlDocument document;
                XmlNode root;
                Stream streamLang;
                System.Collections.ArrayList AvailableLang = new System.Collections.ArrayList();
                langs langEntry;
                System.Collections.ArrayList UserLang = new System.Collections.ArrayList();
                // The resource lists one embedded file name per line. For example, the line
                // "de.xml" with NMSpace "App" names the resource "App.lang.de.xml".
                Stream streamLangFiles = myAssembly.GetManifestResourceStream(NMSpace + ".lang.available.txt");
                StreamReader srLangFiles = new StreamReader(streamLangFiles);
                itemsCount = 0;

                string sline;
                while ((sline = srLangFiles.ReadLine()) != null)
                {
                    langEntry = new langs();
                    sline = sline.Trim();
                    langEntry.Location = 0;
                    langEntry.fullFileName = NMSpace + ".lang." + sline;
                    // If loading a listed resource or reading its lang attribute fails, that entry
                    // is skipped, because it is added only after both succeed.
                    try
                    {
                        streamLang = myAssembly.GetManifestResourceStream(NMSpace + ".lang." + sline);
                        document = new XmlDocument();
                        document.Load(streamLang);
                        streamLang.Close();
                        root = document.DocumentElement;
                        if (itemsCount == 0)
                        {
                            itemsCount = root.ChildNodes.Count;
                        }
                        langEntry.language = root.Attributes["lang"].InnerText;
                        AvailableLang.Add(langEntry);
                    }
                    catch { }
                }
                srLangFiles.Close();

                currentLanguage = -1;
                // The folder sits beside the module of the assembly holding this class, not beside
                // ma.
                string folder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                folder = folder + "\\lang";
                if (Directory.Exists(folder))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs and entities are not fetched while user
                    // files load.
                    doc.XmlResolver = null;
                    string[] filePaths = Directory.GetFiles(folder, "*.xml");
                    if (filePaths.Length > 0)
                    {
                        foreach (string filePath in filePaths)
                        {
                            try
                            {
                                doc.Load(filePath);
                                XmlNode node = doc.DocumentElement;
                                if (node.Name == "language")
                                {
                                    // A folder file counts only if its root is "language", it has
                                    // both lang and appl attributes, appl equals LanguageFileID,
                                    // and lang is not exactly "English". The same doc object is
                                    // reused for each file.
                                    if (node.Attributes["lang"] != null && node.Attributes["appl"] != null)
                                    {
                                        if (node.Attributes["lang"].InnerText != "English" && node.Attributes["appl"].InnerText == LanguageFileID)
                                        {
                                            langEntry = new langs();
                                            langEntry.language = node.Attributes["lang"].InnerText;
                                            langEntry.fullFileName = filePath;
                                            langEntry.Location = 1; //from a file
                                            UserLang.Add(langEntry);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        langList = null;
                    }
                }
                int cnt = 0;
                // Embedded languages come first, so SetLanguage picks an embedded entry over a
                // folder entry with the same name.
                langList = new langs[AvailableLang.Count + UserLang.Count];
                foreach (langs li in AvailableLang)
                {
                    langList[cnt] = li;
                    cnt++;
                }
                foreach (langs li in UserLang)
                {
                    langList[cnt] = li;
                    cnt++;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Returns the name of the loaded language, or an empty string until a SetLanguage call has
        /// succeeded.
        /// </summary>
        public static string GetLanguage()
        {
            if (currentLanguage == -1) return "";
            return langList[currentLanguage].language;
        }

        /// <summary>
        /// Replaces Items with every child element of the file's root, then sorts them. Load
        /// exceptions are not caught here and reach the caller of SetLanguage.
        /// </summary>
        private static void LoadLang(langs lItem)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            XmlNode root;
            
            if (lItem.Location == 1)
            {
                document.Load(lItem.fullFileName);
            }
            else
            {
                Stream s = myAssembly.GetManifestResourceStream(lItem.fullFileName);
                document.Load(s);
            }
            root = document.DocumentElement;
            XmlNodeList nodes = root.ChildNodes;
            Items = new langItem[nodes.Count];
            int cnt = 0;
            foreach (XmlNode n in nodes)
            {
                Items[cnt] = new langItem();
                Items[cnt].tag = n.Name;
                Items[cnt].tag_value = n.InnerText;
                cnt++;
            }
            Array.Sort(Items);
        }

        /// <summary>
        /// Matches lang case-insensitively against langList in order, and falls back to the first
        /// entry named English. Returns false when neither exists or langList is null or empty; the
        /// current language then stays unchanged. A null lang throws when langList is not empty.
        /// </summary>
        public static bool SetLanguage(string lang)
        {
            int i;
            if (langList != null)
            {
                if (langList.Length > 0)
                {
                    for (i = 0; i < langList.Length; i++)
                    {
                        if (lang.ToUpper() == langList[i].language.ToUpper())
                        {
                            LoadLang(langList[i]);
                            // Set only after LoadLang returns, so a load that throws keeps the
                            // previous index.
                            currentLanguage = i;
                            return true;
                        }
                    }
                    for (i = 0; i < langList.Length; i++)
                    {
                        if ("English".ToUpper() == langList[i].language.ToUpper())
                        {
                            LoadLang(langList[i]);
                            currentLanguage = i;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static int GetLangCount()
        {
            if (langList != null)
            {
                return langList.Length;
            }
            return 0;
        }
        /// <summary>
        /// Returns language names in langList order, the same order SetLanguage searches. With no
        /// languages it returns a one-element array holding an empty string, not an empty array.
        /// </summary>
        public static string[] AvailableLanguages()
        {
            string[] s;
            int i;
            if (langList != null)
            {
                if (langList.Length > 0)
                {
                    s = new string[langList.Length];
                    for (i = 0; i < langList.Length; i++)
                    {
                        s[i] = langList[i].language;
                    }
                    return s;
                }
            }
            s = new string[1];
            s[0] = "";
            return s;


        }
    }

}
