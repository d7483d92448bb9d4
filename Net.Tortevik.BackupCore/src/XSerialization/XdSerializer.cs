/*
 * Public entry point for reading and writing objects as XML. It delegates to an XDataReader and an
 * XDataWriter, created on first use, which both call back into it. Each ReadXml or WriteXml call
 * stores its event arguments for the duration of the call and clears them in finally; this is how
 * GetArrayItemType and WriteArrayItem handlers are reached. It also owns the per-name
 * PropertyProtector cache and the optional DocumentTransformer used for version upgrades. Because
 * this state lives on the instance, overlapping calls on one instance would share it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Net.Tortevik.BackupCore.Legacy;

namespace Net.Tortevik.BackupCore.XSerialization
{
    public class XdSerializer
    {
        /// <summary>
        /// Prefixes and URIs for the namespace declarations written on the root; the reader skips
        /// attributes whose local name equals the xsi or xsd prefix.
        /// </summary>
        public const string XsiNamespace = "xsi";
        public const string XsiSpace = "http://www.w3.org/2001/XMLSchema-instance";
        public const string XsdNamespace = "xsd";
        public const string XsdSpace = "http://www.w3.org/2001/XMLSchema";
        public const string TortevikNamespace = "tortevik";
        public const string TortevikSpace = "http://www.tortevik.example/2012/XMLSchema";

        private XDataReader _reader;
        private XDataWriter _writer;
        private Dictionary<string, PropertyProtector> _propertyProtectors;

        public T ReadXml<T>(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader", "The argument cannot be null");
            }

            XDataReader xreader = Reader;

            // The arguments wrap the caller's reader, so a GetArrayItemType handler can inspect
            // the current item element, such as its attributes, to choose a type.
            ArrayItemTypeEventArgs = new ReaderEventArgs<Type>(reader);
            try
            {
                return xreader.ReadValue<T>(reader);
            }
            finally
            {
                // Cleared afterwards, so RaiseGetArrayItemType returns null outside a read.
                ArrayItemTypeEventArgs = null;
            }
        }

        internal XDataReader Reader
        {
            get { return _reader ?? (_reader = new XDataReader(this)); }
        }

        public event EventHandler<ReaderEventArgs<Type>> GetArrayItemType;

        protected void RaiseGetArrayItemType(ReaderEventArgs<Type> e)
        {
            EventHandler<ReaderEventArgs<Type>> handler = GetArrayItemType;
            if (handler != null) handler(this, e);
        }

        internal Type RaiseGetArrayItemType()
        {
            ReaderEventArgs<Type> e = ArrayItemTypeEventArgs;
            if (e != null)
            {
                // Result is reset before each raise, so a handler that sets nothing leaves the
                // item type recorded by the reader in use.
                e.Result = null;
                RaiseGetArrayItemType(e);
                return e.Result;
            }

            return null;
        }

        protected ReaderEventArgs<Type> ArrayItemTypeEventArgs { get; private set; }

        public void WriteXml<T>(XmlWriter writer, T obj)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer", "The argument cannot be null");
            }

            XDataWriter xwriter = Writer;

            WriterEventArgs = new WriterEventArgs(writer);
            try
            {
                xwriter.WriteXml<T>(writer, obj);
            }
            finally
            {
                WriterEventArgs = null;
            }
        }

        internal XDataWriter Writer
        {
            get { return _writer ?? (_writer = new XDataWriter(this)); }
        }

        public event EventHandler<WriterEventArgs> WriteArrayItem;

        protected void RaiseWriteArrayItem(WriterEventArgs e)
        {
            EventHandler<WriterEventArgs> handler = WriteArrayItem;
            if (handler != null) handler(this, e);
        }

        internal void RaiseWriteArrayItemObj(object element)
        {
            WriterEventArgs e = WriterEventArgs;
            if (e != null)
            {
                // The same arguments object is reused for every item, and Element is overwritten
                // each time.
                e.Element = element;
                RaiseWriteArrayItem(e);
            }
        }

        protected WriterEventArgs WriterEventArgs { get; private set; }

        /// <summary>
        /// Null turns off both the version check on read and the version attribute on write.
        /// </summary>
        public IDocumentTransformer DocumentTransformer { get; set; }

        internal PropertyProtector GetPropertyProtector(string propertyName)
        {
            Dictionary<string, PropertyProtector> protectors = PropertyProtectors;
            // Protectors are created on first request and kept for the instance's lifetime, so one
            // encryption name shares a cached value across properties and across calls.
            if (protectors.ContainsKey(propertyName))
            {
                return protectors[propertyName];
            }

            var protector = new PropertyProtector(propertyName);
            protectors.Add(propertyName, protector);
            return protector;
        }

        private Dictionary<string, PropertyProtector> PropertyProtectors
        {
            get { return _propertyProtectors ?? (_propertyProtectors = new Dictionary<string, PropertyProtector>()); }
        }
    }
}
