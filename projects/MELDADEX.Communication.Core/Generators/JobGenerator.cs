using MELDADEX.Communication.Core.Base.Generators;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELDADEX.Communication.Core.Generators
{
    public class JobGenerator : BOGenerator
    {
        private object[] parameters;

        private readonly ForeignKeyHolder foreignKeyHolder;

        public JobGenerator(ForeignKeyHolder foreignKeyHolder)
        {
            this.foreignKeyHolder = foreignKeyHolder;
        }

        public ForeignKeyHolder ForeignKeyHolder => foreignKeyHolder;

        protected override JobCollection BuildJobCollection(IEnumerable<Job> jobs, IEnumerable<JobTemplate> jobTemplates, JobOperation jobOperation, params object[] parameters)
        {
            this.parameters = parameters;

            return base.BuildJobCollection(jobs, jobTemplates, jobOperation, parameters);
        }

        /// <summary>
        /// Run through each job, and find the parameters with the same table name
        /// </summary>
        /// <param name="job"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override IEnumerable<object> GetJobParameters(Job job, object[] parameters)
        {
            return parameters.Where(o => string.Equals(job.Name, GetTableName(o), StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Get the object's name
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        protected virtual string GetTableName(object model)
        {
            return model.GetType().Name;
        }

        protected override object[] GetLinkedParams(Job resultJob, JobCollection linkedJobs, IEnumerable<JobTemplate> jobTemplates, object[] parameters)
        {
            return this.parameters;
        }

        /// <summary>
        /// When a Prerequisite jobs is mocked we need to pass it the parameter of the source method
        /// </summary>
        /// <param name="prerequisite"></param>
        /// <returns></returns>
        protected override object[] GetPrerequisiteParam(Prerequisite prerequisite)
        {
            return this.parameters;
        }

        /// <summary>
        /// Take the parameter with its corresponding jobTemplate and maps out each field
        /// to create the equivalent Job
        /// </summary>
        /// <param name="template">The template with the structure</param>
        /// <param name="model">An object with the values/parameters</param>
        /// <returns></returns>
        protected override IEnumerable<Job> MapJob(JobTemplate template, object model)
        {
            string syncKey = JobHelper.BuildSyncKey(template, model);
            if (JobCached.ContainsKey(syncKey))
            {
                yield return JobCached[syncKey].Clone() as Job;
                yield break;
            }

            Job job = new()
            {
                Table = template.Table,
                Name = template.Name,
                Fields = new(),
                ForeignFields = new(),
                SyncKey = syncKey
            };

            // Set the fields and values
            foreach (var field in template.Fields)
            {
                var cloneField = field.Clone() as Models.Field.Field;
                cloneField.Value = SqlValueHelper.GetStringValue(model.GetPropertyValue(cloneField.Name));
                AddFieldToJob(job, cloneField);
            }

            // Set the foreignFields and values
            foreach (var foreignField in template.ForeignFields)
            {
                var cloneForeignField = foreignField.Clone() as ForeignField;

                string fieldValue = SqlValueHelper.GetStringValue(model.GetPropertyValue(cloneForeignField.Name));
                object fkID = foreignKeyHolder.GetForeignKey(foreignField, fieldValue);
                if (fkID is null && foreignField.Coalesce is not null)
                {
                    foreach (ForeignField coalesceField in foreignField.Coalesce)
                    {
                        fkID = foreignKeyHolder.GetForeignKey(coalesceField, fieldValue);
                        if (fkID is not null)
                        {
                            break;
                        }
                    }
                }
                cloneForeignField.Value = SqlValueHelper.GetStringValue(fkID);
                AddFieldToJob(job, cloneForeignField);
            }

            yield return job;
        }

        protected virtual void AddFieldToJob(Job job, ForeignField field)
        {
            if (field.Coalesce is not null)
            {
                foreach (ForeignField coalesceField in field.Coalesce)
                {
                    coalesceField.Value = field.Value;
                    coalesceField.Name = field.Name;
                }
            }
            job.ForeignFields.Add(field);
        }

        protected virtual void AddFieldToJob(Job job, Models.Field.Field field)
        {
            // Default value use to prevent SQL error on INSERT "required constraint violations"
            if (string.IsNullOrWhiteSpace(field.Value) && field.IsMandatory)
            {
                field.Value = FieldExtensions.GetStringDefaultValue(field);
            }
            job.Fields.Add(field);
        }
    }
}
