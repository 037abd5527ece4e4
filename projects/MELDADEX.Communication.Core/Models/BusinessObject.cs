/*
 * Loads a rule definition, which is a named set of prerequisites, jobs and job templates, either
 * from an XML rule file or from a compressed JSON data string. It can also deep-copy that
 * definition. ProcessRuleFile reads files through ReadRuleFile and keeps each deserialized object
 * in a static per-path cache, but it hands out only clones. Callers can therefore change what they
 * get without touching the cached copy. ParseDataString accepts JSON either wrapped in a
 * DataRootObject envelope or bare. Properties marked XmlIgnore never come from a rule file.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Base.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models.Jobs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace MELDADEX.Communication.Core.Models
{
    [System.Serializable()]
    public class BusinessObject : ElementBase
    {
        public const string ResourcePrefix = @"pack:\";

        /// <summary>
        /// Keyed by the exact path string passed to ProcessRuleFile, so two spellings of one file
        /// make two entries; entries are never removed.
        /// </summary>
        static Dictionary<string, BusinessObject> cache = new Dictionary<string, BusinessObject>();

        [XmlIgnore]
        public BusinessObjectGroup Group { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string ModuleName { get; set; }

        [XmlIgnore]
        public string Destination { get; set; }

        [XmlIgnore]
        public int OriginalSource { get; set; }

        [XmlIgnore]
        [DefaultValue(false)]
        public bool IsForwardedJob { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool BatchMode { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool AllowReorderJobs { get; set; } = true;

        public PrerequisiteCollection Prerequisites { get; set; }

        public JobCollection Jobs { get; set; }

        [JsonIgnore]
        public JobTemplateCollection JobTemplates { get; set; }

        [JsonIgnore]
        public string RuleFilePath { get; set; }

        [XmlIgnore]
        public string DebugInfo { get; set; }

        [XmlIgnore]
        public string StackTrace { get; set; }

        [XmlIgnore]
        public string BuildVersion { get; set; }

        public static BusinessObject ProcessRuleFile(string path)
        {
            // A hit returns a clone of the cached object, and a first load also clones before
            // returning, so the cached instance itself is never given out.
            if (cache.ContainsKey(path))
            {
                return cache[path].Clone() as BusinessObject;
            }

            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(BusinessObject));
                using (var stream = ReadRuleFile(path))
                {
                    BusinessObject bo = (BusinessObject)xs.Deserialize(stream);
                    bo.RuleFilePath = path;
                    // Only a successful deserialization reaches the cache, so a broken file is
                    // read again on every call.
                    cache.Add(path, bo);
                    return bo.Clone() as BusinessObject;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file or a bad resource path, is rethrown as a
                // plain Exception that carries only the path and the inner message.
                throw new Exception(string.Format("The rule file \"{0}\" is not correct.\r\n{1}", path, ex.Message));
            }

        }
        public static BusinessObject ParseDataString(string data)
        {
            string inflated = string.Empty;
            inflated = DataStringHelper.Decompress(data);

            if (string.IsNullOrWhiteSpace(inflated))
            {
                return null;
            }

            DataRootObject dataRoot = null;
            BusinessObject businessObject = null;

            // Bare BusinessObject JSON has no Data member, so the envelope comes back with Data
            // null and the fallback below reads the whole text.
            try
            {
                dataRoot = JsonConvert.DeserializeObject<DataRootObject>(inflated);
            }
            catch
            {
            }

            try
            {
                if (dataRoot == null || dataRoot.Data == null)
                {
                    businessObject = JsonConvert.DeserializeObject<BusinessObject>(inflated);
                }
                else
                {
                    businessObject = JsonConvert.DeserializeObject<BusinessObject>(dataRoot.Data);
                }
            }
            catch
            {
            }

            // Null both for blank input and for JSON that cannot be read as a BusinessObject,
            // since the errors above are swallowed.
            return businessObject;
        }

        /// <summary>
        /// DebugInfo, StackTrace, BuildVersion and IsMandatory are not copied, so a clone has them
        /// at their defaults; the collections and Group are cloned deeply when not null.
        /// </summary>
        protected override object OnClone()
        {
            return new BusinessObject()
            {
                AllowReorderJobs = this.AllowReorderJobs,
                BatchMode = this.BatchMode,
                Name = this.Name,
                ModuleName = this.ModuleName,
                Destination = this.Destination,
                OriginalSource = this.OriginalSource,
                IsForwardedJob = this.IsForwardedJob,
                Prerequisites = this.Prerequisites?.Clone() as PrerequisiteCollection,
                Jobs = this.Jobs?.Clone() as JobCollection,
                JobTemplates = this.JobTemplates?.Clone() as JobTemplateCollection,
                RuleFilePath = this.RuleFilePath,
                Group = this.Group?.Clone() as BusinessObjectGroup
            };
        }

        private static Stream ReadRuleFile(string path)
        {
            // Example: "pack:\Rules;Sets\Orders.xml" becomes "Rules;Sets.Orders.xml" and loads
            // resource "Sets.Orders.xml" from Rules.dll; backslashes in the assembly part also
            // turn into dots.
            if (path.StartsWith(ResourcePrefix))
            {
                path = path.Remove(0, ResourcePrefix.Length)
                           .Replace(@"\", ".");

                string[] parts = path.Split(';');
                if (parts.Length != 2)
                {
                    throw new Exception("Resource path is not correct. It should be: pack:\\[AssemblyName];[ResourceName]");
                }

                return Assembly.LoadFrom(parts[0] + ".dll")
                               .GetManifestResourceStream(parts[1]);
            }
            else
            {
                // Any other path opens as a plain file, read-only, with shared read so other
                // readers are not locked out.
                return new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }
        }
    }
}
