/*
 * Exchanges UTF-8 text through a memory-mapped file. Write encodes the content, holds a
 * SingleGlobalInstance created with 1000 and the mmf name while it copies the bytes from offset 0,
 * and ends them with a zero byte when room remains. Read copies the whole view and decodes up to
 * the first zero byte.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace MELDADEX.Framework.Extensions
{
    public static class MMFExtension
    {
        public static string Read(MemoryMappedFile mmf)
        {
            byte[] bytes = ReadMemoryMappedFile(mmf);
            // Stopping at the first zero hides leftovers of an earlier, longer write: writing
            // "abc" over "abcdef" puts a zero at index 3, and Read returns "abc".
            var stopAtNullIdx = Array.IndexOf(bytes, (byte)0);
            if (stopAtNullIdx < 0)
                stopAtNullIdx = bytes.Length;
            var stringRepresentation = Encoding.UTF8.GetString(bytes, 0, stopAtNullIdx);
            return stringRepresentation.TrimEnd('\x0');
        }

        public static void Write(MemoryMappedFile mmf, string content, string mmfName)
        {
            using (var guard = new SingleGlobalInstance(1000, mmfName))
            {
                var data = Encoding.UTF8.GetBytes(content);
                WriteData(mmf, data);

                
            }


        }
        private static byte[] ReadMemoryMappedFile(MemoryMappedFile mmf)
        {
            // An offset and size of 0 map the view over the whole file.
            using (MemoryMappedViewStream stream = mmf.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
            using (BinaryReader reader = new BinaryReader(stream))
                return reader.ReadAllBytes();
        }

        private static void WriteData(MemoryMappedFile mmf, byte[] data)
        {
            using (MemoryMappedViewStream accessor = mmf.CreateViewStream(0, 0, MemoryMappedFileAccess.ReadWrite))
            {
                accessor.Write(data, 0, data.Length);
                // The terminator is written only when the data leaves room; content that fills the
                // view has no zero, and Read then decodes every byte.
                if (accessor.Position < accessor.Length)
                    accessor.WriteByte(0);
                accessor.Seek(0, SeekOrigin.Begin);
            }
        }


        public static byte[] ReadAllBytes(this BinaryReader reader)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Reads in 4096-byte chunks until Read returns 0 at the end of the view.
                byte[] buffer = new byte[4096];
                int count;
                while ((count = reader.Read(buffer, 0, buffer.Length)) != 0)
                    ms.Write(buffer, 0, count);
                return ms.ToArray();
            }
        }

    }
}
