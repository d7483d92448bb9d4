/*
 * Upgrades an older XML document to the current format and then deserializes it. It asks the
 * transformers provider for an XSLT stylesheet that maps the stored version to CurrentVersion,
 * compiles it, runs it over the source file into an in-memory buffer, and passes the rewritten XML
 * to the serializer. The version and root-attribute settings are plain properties that the
 * serializer's reader and writer consult to decide whether an upgrade is needed and how to stamp
 * the version on output.
 */
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.BackupCore.Legacy
{
    public class DefaultDocumentTransformer : IDocumentTransformer
    {
        public DefaultDocumentTransformer(XdSerializer serializer, ITransformersProvider transformersProvider)
        {
            Serializer = serializer;
            TransformersProvider = transformersProvider;
        }

        public XdSerializer Serializer { get; private set; }

        public T UpdateAndRead<T>(string sourceFile, int docVersion)
        {
            T result;
            var transform = new XslCompiledTransform();

            // The stylesheet covers the step from docVersion to CurrentVersion, so CurrentVersion
            // must be set before this method is called.
            string xslContent = TransformersProvider.GetTransformationString(docVersion, CurrentVersion);
            using (XmlReader reader = XmlReader.Create(new StringReader(xslContent)))
            {
                transform.Load(reader);
            }

            using(var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    // The source is read by path, so the stored file is read again from disk
                    // rather than taken from any reader the caller already holds.
                    transform.Transform(sourceFile, writer);
                }

                // Rewinds the buffer the writer just filled; without this the reader would start
                // at the end and see no XML.
                stream.Seek(0, SeekOrigin.Begin);

                using (XmlReader reader = XmlReader.Create(stream))
                {
                    // Parsing happens inside the using block because the reader draws from the
                    // still-open memory stream.
                    result = Serializer.ReadXml<T>(reader);
                }
            }

            return result;
        }

        public int CurrentVersion { get; set; }

        public string RootAttributeNamespace { get; set; }

        public string RootAttributeNamespaceValue { get; set; }

        public string VersionAttributeName { get; set; }

        public ITransformersProvider TransformersProvider { get; private set; }
    }
}
