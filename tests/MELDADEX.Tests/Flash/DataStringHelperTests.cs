/*
 * Checks that DataStringHelper's compression round-trips text, business objects and business
 * commands. IsCompressed is expected to tell compressed output from plain JSON. The business
 * object comes from CoreGeneratorTests.GenerateItem.
 */
using System;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using Newtonsoft.Json;
using Xunit;

namespace MELDADEX.Tests.Flash
{
    public class DataStringHelperTests
    {
        [Fact]
        public void Text_round_trips_and_only_compressed_text_counts_as_compressed()
        {
            // Non-ASCII characters and symbols check that the text encoding survives the round
            // trip.
            const string text = "{\"Name\":\"Ärger – 100 %\"}";

            var compressed = DataStringHelper.Compress(text);

            Assert.Equal(text, DataStringHelper.Decompress(compressed));
            Assert.True(compressed.IsCompressed());
            Assert.False(text.IsCompressed());
            // Whitespace-only input compresses to an empty string.
            Assert.Equal(string.Empty, DataStringHelper.Compress(" "));
        }

        [Fact]
        public void A_business_object_round_trips_bare_and_inside_a_data_root()
        {
            var bo = CoreGeneratorTests.GenerateItem(JobOperation.Insert);
            var data = DataStringHelper.Compress(bo);

            var bare = BusinessObject.ParseDataString(data);
            // The same object serialized, wrapped with GetBOJson and compressed must parse to the
            // same jobs as the bare form.
            var wrapped = BusinessObject.ParseDataString(DataStringHelper.Compress(DataStringHelper.GetBOJson(DataStringHelper.SerializeBusinessObject(bo))));

            foreach (var parsed in new[] { bare, wrapped })
            {
                var job = Assert.Single(parsed.Jobs);
                Assert.Equal((JobOperation.Insert, "Item"), (job.Operation, job.Table));
                // Index 1 is Description, since SyncGuid is the template's first field.
                Assert.Equal("Widget", job.Fields[1].Value);
            }
        }

        [Fact]
        public void A_command_round_trips_with_its_parameter()
        {
            // The command name and its parameter are packed together. The parameter comes back as
            // a JSON string in CommandParameter.
            var data = DataStringHelper.Compress("UpdateBOGroupStatus", new NamedParameter { Name = "Orders" });

            var command = DataStringHelper.Decompress<BusinessCommand>(data);

            Assert.Equal("UpdateBOGroupStatus", command.CommandName);
            Assert.Equal("Orders", JsonConvert.DeserializeObject<NamedParameter>(command.CommandParameter).Name);
        }

        public class NamedParameter : BusinessCommandParameter
        {
            public string Name { get; set; }
        }
    }
}
