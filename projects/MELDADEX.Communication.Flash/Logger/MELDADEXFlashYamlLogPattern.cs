/*
 * Builds the YAML serializer and deserializer for flash log entries, adding two custom tags to the
 * base mappings. A shared instance is created lazily on first access.
 */
using MELDADEX.Communication.Flash.Logger.Models;
using MELDADEX.Framework.Logger;
using YamlDotNet.Serialization;

namespace MELDADEX.Communication.Flash.Logger
{
    public class MELDADEXFlashYamlLogPattern : YamlLogPattern
    {
        #region Instance
        private static MELDADEXFlashYamlLogPattern? instance;
        public static MELDADEXFlashYamlLogPattern Instance
        {
            get
            {
                if (instance == null)
                    instance = new MELDADEXFlashYamlLogPattern();
                return instance;
            }
        }
        #endregion
        #region YmlPattern Construction
        /// <summary>
        /// Reading maps each tag back to its entry type, so tagged entries come back with their
        /// extra fields.
        /// </summary>
        protected override DeserializerBuilder GetDeserializerBuilder()
        {
            return base.GetDeserializerBuilder()
                 .WithTagMapping("!MELDADEXFlashException", typeof(MELDADEXFlashExceptionLogEntry))
                 .WithTagMapping("!MELDADEXFlashBOException", typeof(MELDADEXFlashBOExceptionLogEntry));
        }
        /// <summary>
        /// Writing uses the same tags as reading, so anything written here can be read back into
        /// the same types.
        /// </summary>
        protected override SerializerBuilder GetSerializerBuilder()
        {
            return base.GetSerializerBuilder()
                .WithTagMapping("!MELDADEXFlashException", typeof(MELDADEXFlashExceptionLogEntry))
                .WithTagMapping("!MELDADEXFlashBOException", typeof(MELDADEXFlashBOExceptionLogEntry));
        }
        #endregion

    }
}
