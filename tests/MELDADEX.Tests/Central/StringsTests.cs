/*
 * Checks the Strings resource class by reflection: each public static string property must give a
 * non-blank value. Their count is pinned at 260, so adding or removing one fails here until the
 * number changes.
 */
using System.Linq;
using System.Reflection;
using MELDADEX.Central.Communication.Resources;
using Xunit;

namespace MELDADEX.Tests.Central
{
    public class StringsTests
    {
        [Fact]
        public void Every_string_resolves()
        {
            var properties = typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(o => o.PropertyType == typeof(string)).ToList();

            Assert.Equal(260, properties.Count);
            Assert.All(properties, o => Assert.False(string.IsNullOrWhiteSpace((string)o.GetValue(null)), o.Name));
        }

        [Fact]
        public void Grace_and_panic_messages_take_the_remaining_time()
        {
            // Both messages are format strings whose placeholder takes the remaining time as text.
            Assert.Contains("3 hours", string.Format(Strings.License_Cannot_Restore_Internet_In_Grace_Period_Msg, "3 hours"));
            Assert.Contains("10 minutes", string.Format(Strings.License_Cannot_Restore_Internet_In_Panic_Mode_Msg, "10 minutes"));
        }
    }
}
