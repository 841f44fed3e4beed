/*
 * Builds and unpacks cabinet files with plain stream reads and writes, holding all content in
 * memory. Write concatenates every file under a folder into one folder stream and works out all
 * offsets first. It then writes the header, one folder entry, the file entries and the data as
 * uncompressed blocks. Extract reads the header, folder and file tables, rebuilds each folder's
 * bytes from its blocks, inflating MSZIP ones, and cuts each file out by offset and size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// Reads and writes the cabinet files that hold a form template (.xsn): one folder of files,
    /// written uncompressed; read uncompressed or MSZIP-compressed.
    /// </summary>
    internal static class Cabinet
    {
        private const int BlockSize = 32768;

        public static void Write(DirectoryInfo files, string cabFileName)
        {
            List<FileInfo> entries = new List<FileInfo>(files.GetFiles("*", SearchOption.AllDirectories));
            List<byte[]> names = new List<byte[]>();
            long total = 0;
            foreach (FileInfo file in entries)
            {
                // Names are relative to the folder, with backslashes and a closing zero byte, so
                // sub/view.xsl under it becomes "sub\view.xsl\0". Trimming the separator keeps the
                // +1 right when the folder path ends with one.
                names.Add(Encoding.UTF8.GetBytes(file.FullName.Substring(files.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1).Replace('/', '\\') + "\0"));
                total += file.Length;
            }

            // Files are stored in the order GetFiles returned them, and that order fixes each
            // file's offset.
            byte[] data = new byte[total];
            int position = 0;
            foreach (FileInfo file in entries)
            {
                byte[] content = File.ReadAllBytes(file.FullName);
                Buffer.BlockCopy(content, 0, data, position, content.Length);
                position += content.Length;
            }
            // Rounds up: 70000 bytes give 3 blocks of 32768, 32768 and 4464 bytes.
            int blocks = (data.Length + BlockSize - 1) / BlockSize;

            // The header written below is 36 bytes and the single folder entry 8, so the file
            // table starts at 44. Each file entry adds 16 bytes plus its name and each data block
            // an 8-byte prefix, which makes cabinetSize the exact file length.
            int filesOffset = 36 + 8;
            int dataOffset = filesOffset;
            for (int i = 0; i < entries.Count; i++)
                dataOffset += 16 + names[i].Length;
            int cabinetSize = dataOffset + blocks * 8 + data.Length;

            using (BinaryWriter writer = new BinaryWriter(File.Create(cabFileName)))
            {
                writer.Write(Encoding.ASCII.GetBytes("MSCF"));
                writer.Write(0);
                writer.Write(cabinetSize);
                writer.Write(0);
                writer.Write(filesOffset);
                writer.Write(0);
                writer.Write((byte)3);
                writer.Write((byte)1);
                writer.Write((ushort)1);
                writer.Write((ushort)entries.Count);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write((ushort)0);

                // The lone folder entry, with a compression field of 0, which Extract reads as
                // stored bytes.
                writer.Write(dataOffset);
                writer.Write((ushort)blocks);
                writer.Write((ushort)0);

                uint offset = 0;
                for (int i = 0; i < entries.Count; i++)
                {
                    DateTime time = entries[i].LastWriteTime;
                    writer.Write((uint)entries[i].Length);
                    // Offsets count positions in the folder stream, not in the cabinet file.
                    writer.Write(offset);
                    writer.Write((ushort)0);
                    // Date and time use the DOS packing; seconds are halved, so 14:30:47 is stored
                    // as (14<<11)|(30<<5)|23 = 29655.
                    writer.Write((ushort)(((time.Year - 1980) << 9) | (time.Month << 5) | time.Day));
                    writer.Write((ushort)((time.Hour << 11) | (time.Minute << 5) | (time.Second / 2)));
                    writer.Write((ushort)0x20);
                    writer.Write(names[i]);
                    offset += (uint)entries[i].Length;
                }

                for (int start = 0; start < data.Length; start += BlockSize)
                {
                    int length = Math.Min(BlockSize, data.Length - start);
                    // Zero goes where the checksum sits, and packed and unpacked sizes are equal
                    // because the block is copied as is.
                    writer.Write(0);
                    writer.Write((ushort)length);
                    writer.Write((ushort)length);
                    writer.Write(data, start, length);
                }
            }
        }

        public static void Extract(string cabFileName, DirectoryInfo destination)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(cabFileName)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "MSCF")
                    throw new InvalidDataException(string.Format("{0} is not a cabinet file.", cabFileName));
                reader.ReadBytes(12);
                uint filesOffset = reader.ReadUInt32();
                reader.ReadBytes(6);
                int folderCount = reader.ReadUInt16();
                int fileCount = reader.ReadUInt16();
                int flags = reader.ReadUInt16();
                reader.ReadBytes(4);
                // Flag values 1 and 2 mark a cabinet in a multi-file set, which is refused. Value
                // 4 means reserve sizes follow, and each folder and data entry then carries that
                // many extra bytes, which are skipped below.
                if ((flags & 3) != 0)
                    throw new NotSupportedException("Cabinet sets that span several files are not supported.");
                int folderReserve = 0, dataReserve = 0;
                if ((flags & 4) != 0)
                {
                    int headerReserve = reader.ReadUInt16();
                    folderReserve = reader.ReadByte();
                    dataReserve = reader.ReadByte();
                    reader.ReadBytes(headerReserve);
                }

                long[] folderStarts = new long[folderCount];
                int[] folderBlocks = new int[folderCount];
                int[] folderTypes = new int[folderCount];
                for (int i = 0; i < folderCount; i++)
                {
                    folderStarts[i] = reader.ReadUInt32();
                    folderBlocks[i] = reader.ReadUInt16();
                    // Keeps the low four bits, the compression kind: 0 is stored, 1 is MSZIP, and
                    // any other value fails at the folder's first block.
                    folderTypes[i] = reader.ReadUInt16() & 0x0F;
                    reader.ReadBytes(folderReserve);
                }

                // Seeking here skips any header reserve. Each name is then read up to its zero
                // byte and decoded as UTF-8.
                reader.BaseStream.Position = filesOffset;
                uint[] sizes = new uint[fileCount], offsets = new uint[fileCount];
                int[] folders = new int[fileCount];
                string[] fileNames = new string[fileCount];
                for (int i = 0; i < fileCount; i++)
                {
                    sizes[i] = reader.ReadUInt32();
                    offsets[i] = reader.ReadUInt32();
                    folders[i] = reader.ReadUInt16();
                    reader.ReadBytes(6);
                    List<byte> name = new List<byte>();
                    for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                        name.Add(b);
                    fileNames[i] = Encoding.UTF8.GetString(name.ToArray());
                }

                byte[][] folderData = new byte[folderCount][];
                for (int f = 0; f < folderCount; f++)
                {
                    reader.BaseStream.Position = folderStarts[f];
                    MemoryStream content = new MemoryStream();
                    for (int b = 0; b < folderBlocks[f]; b++)
                    {
                        reader.ReadUInt32();
                        int packed = reader.ReadUInt16();
                        int unpacked = reader.ReadUInt16();
                        reader.ReadBytes(dataReserve);
                        byte[] block = reader.ReadBytes(packed);
                        if (folderTypes[f] == 0)
                            content.Write(block, 0, block.Length);
                        else if (folderTypes[f] == 1 && block.Length > 2 && block[0] == 'C' && block[1] == 'K')
                            using (DeflateStream inflater = new DeflateStream(new MemoryStream(block, 2, block.Length - 2), CompressionMode.Decompress))
                            {
                                byte[] buffer = new byte[unpacked];
                                int read = 0, n;
                                while (read < unpacked && (n = inflater.Read(buffer, read, unpacked - read)) > 0)
                                    read += n;
                                content.Write(buffer, 0, read);
                            }
                        else
                            throw new NotSupportedException("Only uncompressed and MSZIP cabinet folders are supported.");
                    }
                    folderData[f] = content.ToArray();
                }

                for (int i = 0; i < fileCount; i++)
                {
                    // Backslashes in the stored name become local separators, and subfolders are
                    // created before each file is written from its folder's rebuilt bytes.
                    string target = Path.Combine(destination.FullName, fileNames[i].Replace('\\', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (FileStream output = File.Create(target))
                        output.Write(folderData[folders[i]], (int)offsets[i], (int)sizes[i]);
                }
            }
        }
    }
}
