using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlvoLor.IO.Formats.NP
{
    /// <summary>
    /// A directory or file in an NP tree. A file node holds bytes, or is bound to an NpInternalFile
    /// that writes the bytes when the tree is saved.
    /// Binary layout: "NP" + version byte, then per node: name, isDirectory, then child count and
    /// children, or byte length and bytes.
    /// </summary>
    public class Node
    {
        private const byte Version = 1;
        private readonly List<Node> nodes = new List<Node>();
        private byte[] data;
        private NpInternalFile file;

        public Node(string name, bool isDirectory)
        {
            Name = name;
            IsDirectory = isDirectory;
        }

        public string Name { get; private set; }
        public bool IsDirectory { get; private set; }

        public IEnumerable<Node> Nodes
        {
            get { return nodes; }
        }

        public Node FindNode(string name)
        {
            return nodes.FirstOrDefault(n => n.Name == name);
        }

        /// <summary>
        /// Adds a child, replacing any other child with the same name.
        /// </summary>
        public void AddNode(Node node)
        {
            var index = nodes.FindIndex(n => n.Name == node.Name);
            if (index < 0)
                nodes.Add(node);
            else
                nodes[index] = node;
        }

        public Node AddFile(NpInternalFile npFile)
        {
            var existing = FindNode(npFile.Name);
            if (existing != null && existing.file == npFile)
                return existing;

            var node = new Node(npFile.Name, false) { file = npFile };
            AddNode(node);
            return node;
        }

        /// <summary>
        /// Reads this node's bytes into the file and binds the file to this node for later saves.
        /// </summary>
        public void ReadFile(NpInternalFile npFile)
        {
            var bytes = GetData();
            if (bytes.Length > 0)
            {
                using (var reader = new BinaryReader(new MemoryStream(bytes)))
                    npFile.Read(reader);
            }

            file = npFile;
            data = null;
        }

        private byte[] GetData()
        {
            if (file == null)
                return data ?? new byte[0];

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
                file.Write(writer);
            return stream.ToArray();
        }

        public void Write(string path)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write((byte) 'N');
                writer.Write((byte) 'P');
                writer.Write(Version);
                Write(writer);
            }
        }

        public static Node Read(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.ReadByte() != 'N' || reader.ReadByte() != 'P' || reader.ReadByte() != Version)
                    throw new InvalidDataException("Not an NP file: " + path);
                return Read(reader);
            }
        }

        private void Write(BinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(IsDirectory);
            if (IsDirectory)
            {
                writer.Write(nodes.Count);
                foreach (var node in nodes)
                    node.Write(writer);
            }
            else
            {
                var bytes = GetData();
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }

        private static Node Read(BinaryReader reader)
        {
            var node = new Node(reader.ReadString(), reader.ReadBoolean());
            var count = reader.ReadInt32();
            if (node.IsDirectory)
            {
                for (var i = 0; i < count; i++)
                    node.nodes.Add(Read(reader));
            }
            else
            {
                node.data = reader.ReadBytes(count);
                if (node.data.Length != count)
                    throw new EndOfStreamException();
            }

            return node;
        }
    }
}
