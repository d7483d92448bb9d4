/*
 * Declares a contract that reads a source file as type T from its document version, with settings
 * for the version and root attributes.
 */
using System.Xml.Xsl;

namespace Net.Tortevik.BackupCore.Legacy
{
    public interface IDocumentTransformer
    {
        T UpdateAndRead<T>(string sourceFile, int docVersion);

        int CurrentVersion { get; set; }

        string RootAttributeNamespace { get; set; }

        string RootAttributeNamespaceValue { get; set; }

        string VersionAttributeName { get; set; }

        /// <summary>
        /// Read-only: callers cannot swap the provider.
        /// </summary>
        ITransformersProvider TransformersProvider { get; }
    }
}
