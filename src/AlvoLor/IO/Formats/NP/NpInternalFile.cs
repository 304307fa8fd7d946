using System.IO;

namespace AlvoLor.IO.Formats.NP
{
    /// <summary>
    /// A file in an NP tree whose bytes are produced and read by the subclass.
    /// </summary>
    public abstract class NpInternalFile
    {
        protected NpInternalFile(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        protected abstract void WriteInternal(BinaryWriter writer);

        protected abstract void ReadInternal(BinaryReader reader);

        internal void Write(BinaryWriter writer)
        {
            WriteInternal(writer);
        }

        internal void Read(BinaryReader reader)
        {
            ReadInternal(reader);
        }
    }
}
