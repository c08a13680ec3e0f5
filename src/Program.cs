/*
 * Builds one XML file from a directory tree: Execute opens the writer and root element, AppendInfo
 * walks postbox depth-first, and AppendXmlFile copies each .egml file's root contents inside that
 * root. Files of a folder are copied before its subfolders.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

namespace EgCollector
{
    class Program
    {
        private static void AppendXmlFile(XmlWriter writer, string path)
        {
            XmlTextReader reader = new XmlTextReader(path);
            // With no resolver, external DTDs or entities referenced by the file are not fetched.
            reader.XmlResolver = null;
            try
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        // ReadInnerXml returns the element's contents without its own tags and
                        // moves past its end tag, so nested elements are not copied twice;
                        // WriteRaw inserts them unescaped.
                        writer.WriteRaw(reader.ReadInnerXml());
                    }
                }
            }
            finally
            {
                reader.Close();
            }
        }

        private static void AppendInfo(XmlWriter writer, string dir)
        {
            string[] files = Directory.GetFiles(dir);
            for (int i = 0; i < files.Length; ++i)
            {
                // Lowercasing makes the match case-insensitive, so "A.EGML" is included.
                if (files[i].ToLower().EndsWith(".egml"))
                {
                    AppendXmlFile(writer, files[i]);
                }
            }

            string[] dirs = Directory.GetDirectories(dir);
            for (int i = 0; i < dirs.Length; ++i)
            {
                AppendInfo(writer, dirs[i]);
            }
        }

        public static int Execute(string path)
        {
            XmlWriter writer = new XmlTextWriter(path, Encoding.UTF8);
            try
            {
                // Passing true marks the document standalone in its declaration.
                writer.WriteStartDocument(true);
                writer.WriteRaw("\n");
                writer.WriteRaw("\n");
                writer.WriteStartElement("GATHERED_DATA");
                writer.WriteRaw("\n");

                AppendInfo(writer, "postbox");

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception e)
            {
                // Any exception, such as a missing postbox folder or a malformed file, is reported
                // on standard error and returns -1; it may leave a partial file.
                Console.Error.WriteLine(e.Message);
                return -1;
            }
            finally
            {
                writer.Close();
            }

            return 0;
        }

        static int Main(string[] args)
        {
            // Both paths are relative to the working directory, and the result becomes the exit
            // code.
            return Execute("tmp.xml");
        }
    }
}
