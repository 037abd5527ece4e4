/*
 * Tests MELDADEXMemoryCache instances that share entries by name. Each Initialize with the same
 * Name, MaxCount and MaxEntryLength attaches to the same entries, and ReadNew returns what was
 * appended since that instance last read. The backing file, named after the cache under the temp
 * folder, is deleted once both instances are disposed.
 */
using System;
using System.IO;
using System.Linq;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural;
using Xunit;

namespace MELDADEX.Tests.Framework
{
    public class MELDADEXMemoryCacheTests
    {
        [Fact]
        public void A_reader_gets_what_a_writer_appends_within_the_last_MaxCount_entries()
        {
            var name = "test-" + Guid.NewGuid().ToString("N");
            var writer = new MELDADEXMemoryCache();
            var reader = new MELDADEXMemoryCache();
            try
            {
                // Three slots of up to 64 characters each.
                writer.Initialize(new MELDADEXMemoryCacheInitArgument { Name = name, MaxCount = 3, MaxEntryLength = 64 });
                reader.Initialize(new MELDADEXMemoryCacheInitArgument { Name = name, MaxCount = 3, MaxEntryLength = 64, IsReadOnly = true });

                writer.Append("one");
                writer.Append("two");
                Assert.Equal(new[] { "one", "two" }, reader.ReadNew().ToList());
                // A second ReadNew with nothing appended in between returns no entries.
                Assert.Empty(reader.ReadNew());

                writer.Append("three");
                writer.Append("four");   // the fourth entry takes the first one's slot
                Assert.Equal(new[] { "three", "four" }, reader.ReadNew().ToList());
                // Count is the total ever appended, four, not the three slots.
                Assert.Equal(4, reader.Count);
                // Index 3 is the fourth entry; index 0 has fallen out of the last three, so it
                // reads as empty rather than as the slot's new content.
                Assert.Equal("four", reader.ReadAt(3));
                Assert.Equal(string.Empty, reader.ReadAt(0));
            }
            finally
            {
                reader.Dispose();
                writer.Dispose();
                // Deleted only after both instances are disposed.
                File.Delete(Path.Combine(Path.GetTempPath(), "MELDADEXMemoryCache-" + name));
            }
        }

        [Fact]
        public void A_writer_still_reads_what_another_writer_appended_before_its_own_entry()
        {
            var name = "test-" + Guid.NewGuid().ToString("N");
            var first = new MELDADEXMemoryCache();
            var second = new MELDADEXMemoryCache();
            try
            {
                first.Initialize(new MELDADEXMemoryCacheInitArgument { Name = name, MaxCount = 3, MaxEntryLength = 64 });
                second.Initialize(new MELDADEXMemoryCacheInitArgument { Name = name, MaxCount = 3, MaxEntryLength = 64 });

                second.Append("from second");
                first.Append("from first");
                // ReadNew on a writer returns the other writer's earlier entry and its own, in
                // append order.
                Assert.Equal(new[] { "from second", "from first" }, first.ReadNew().ToList());
            }
            finally
            {
                second.Dispose();
                first.Dispose();
                File.Delete(Path.Combine(Path.GetTempPath(), "MELDADEXMemoryCache-" + name));
            }
        }
    }
}
