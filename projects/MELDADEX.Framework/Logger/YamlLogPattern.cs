/*
 * Holds the YamlDotNet serializer and deserializer used for log files. Each is built once, on
 * first use, from an overridable builder method, so subclasses can change the settings.
 */
using MELDADEX.Framework.Logger.Models;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.TypeInspectors;
using YamlDotNet.Serialization.TypeResolvers;

namespace MELDADEX.Framework.Logger
{
    public class YamlLogPattern
    {
        private ISerializer serializer;
        private IDeserializer deserializer;
        
        public ISerializer Serializer
        {
            get
            {
                if (this.serializer is null)
                {
                    this.serializer = this.GetSerializerBuilder().Build();  
                }

                return this.serializer;
            }
        }

        public IDeserializer Deserializer
        {
            get
            {
                if (this.deserializer is null)
                {
                    this.deserializer = this.GetDeserializerBuilder().Build();  
                }

                return this.deserializer;
            }
        }

        protected virtual SerializerBuilder GetSerializerBuilder()
        {
            // Writing omits null members and disables anchors and aliases, so a repeated object is
            // written in full each time; the tag mappings tie !Log and !Exception to the entry
            // types.
            return new SerializerBuilder()
                .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
                .DisableAliases()
                .WithTypeInspector(inspector => new ExceptionInspector(inspector))
                .WithTagMapping("!Log", typeof(LogEntry))
                .WithTagMapping("!Exception", typeof(ExceptionLogEntry));
        }

        protected virtual DeserializerBuilder GetDeserializerBuilder()
        {
            // Reading skips YAML keys with no matching property and ignores fields, and its
            // inspector also drops InnerException, so nested exceptions are not rebuilt.
            return new DeserializerBuilder()
                .IgnoreUnmatchedProperties()
                .IgnoreFields()
                .WithTypeInspector(inspector => new ExceptionInspector(inspector, true))
                .WithTagMapping("!Log", typeof(LogEntry))
                .WithTagMapping("!Exception", typeof(ExceptionLogEntry));
        }
    }
}
