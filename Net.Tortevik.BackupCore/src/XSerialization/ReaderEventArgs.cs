/*
 * Carries the XmlReader being parsed to event handlers and lets a handler pass back a result of
 * type T.
 */
using System;
using System.Xml;

namespace Net.Tortevik.BackupCore.XSerialization
{
    public class ReaderEventArgs<T> : EventArgs
    {
        public ReaderEventArgs(XmlReader reader)
        {
            Reader = reader;
        }

        public XmlReader Reader { get; private set; }

        public T Result { get; set; }
    }
}
