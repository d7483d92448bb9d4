/*
 * Carries the XmlWriter in use and, for each array item, the element being written, to
 * WriteArrayItem handlers.
 */
using System;
using System.Xml;

namespace Net.Tortevik.BackupCore.XSerialization
{
    public class WriterEventArgs : EventArgs
    {
        public WriterEventArgs(XmlWriter writer)
        {
            Writer = writer;
        }

        public XmlWriter Writer { get; private set; }

        public object Element { get; internal set; }
    }
}
