/*
 * One entry on the reader's stack: the object built for an element, its element name, its parent
 * entry, and, for collections, their item type.
 */
using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
    internal class ReaderObjectProxy
    {
        public object Data { get; set; }

        public string Name { get; set; }

        public ReaderObjectProxy Parent { get; set; }

        public bool IsArrayItem { get; set; }

        public Type ItemsType { get; set; }
    }
}
