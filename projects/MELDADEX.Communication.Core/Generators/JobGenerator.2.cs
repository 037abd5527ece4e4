/*
 * Builds jobs from job templates and model objects, reading each field's value from the model
 * property of the same name and resolving foreign-field values through a ForeignKeyHolder.
 * BuildJobCollection stores the parameters array before calling the base class. GetLinkedParams
 * and GetPrerequisiteParam later return that stored array, so they depend on BuildJobCollection
 * having run first. GetJobParameters assigns models to a job by matching the job name against each
 * model's table name. MapJob returns a clone of a cached job when its sync key is already in
 * JobCached, and otherwise builds a new job.
 */
using MELDADEX.Communication.Core.Base.Generators;
using MELDADEX.Communication.Core.Builders;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models.Enums;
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
        /// <summary>
        /// Null until BuildJobCollection runs, then holds the array from its most recent call.
        /// </summary>
        private object[] parameters;
        private readonly ForeignKeyHolder foreignKeyHolder;
        public JobGenerator(ForeignKeyHolder foreignKeyHolder)
        {
            this.foreignKeyHolder = foreignKeyHolder;
        }
        public ForeignKeyHolder ForeignKeyHolder => foreignKeyHolder;

        protected override JobCollection BuildJobCollection(IEnumerable<Job> jobs, IEnumerable<JobTemplate> jobTemplates, JobOperation jobOperation, object[] parameters)
        {
            this.parameters = parameters;
            return base.BuildJobCollection(jobs, jobTemplates, jobOperation, parameters);
        }

        protected override IEnumerable<object> GetJobParameters(Job job, object[] parameters)
        {
            // The comparison ignores case, so a job named "customer" receives objects whose type
            // is named Customer.
            return parameters.Where(o => string.Equals(job.Name, GetTableName(o), StringComparison.InvariantCultureIgnoreCase));
        }
        /// <summary>
        /// Overriding this changes which models GetJobParameters gives to each job.
        /// </summary>
        protected virtual string GetTableName(object model)
        {
            return model.GetType().Name;
        }
        protected override object[] GetLinkedParams(Job resultJob, JobCollection linkedJobs, IEnumerable<JobTemplate> jobTemplates, object[] parameters)
        {
            // Ignores its own parameters argument and returns the stored array.
            return this.parameters;
        }
        protected override object[] GetPrerequisiteParam(Prerequisite prerequisite)
        {
            return parameters;
        }
        protected override IEnumerable<Job> MapJob(JobTemplate template, object model)
        {
            var syncKey = JobHelper.BuildSyncKey(template, model);
            // On a cache hit, only the clone is yielded and no fields are rebuilt from the model.
            if (JobCached.ContainsKey(syncKey))
            {
                yield return JobCached[syncKey].Clone() as Job;
                yield break;
            }
            var job = new Job
            {
                Table = template.Table,
                Name = template.Name,
                Fields = new Models.Field.FieldCollection(),
                ForeignFields = new Models.Field.ForeignFieldCollection(),
                SyncKey = syncKey
            };
            foreach (var field in template.Fields)
            {
                var cloned = field.Clone() as Models.Field.Field;
                // The property is looked up by the template field's name, so that name must match
                // a property on the model.
                cloned.Value = SqlValueHelper.GetStringValue(model.GetPropertyValue(cloned.Name));
                AddFieldToJob(job, cloned);
            }

            foreach (var foreignField in template.ForeignFields)
            {
                var cloned = foreignField.Clone() as Models.Field.ForeignField;
                var modelValue = SqlValueHelper.GetStringValue(model.GetPropertyValue(cloned.Name));

                // If this lookup returns null, each Coalesce entry is tried in order until one
                // returns a non-null key. If every lookup fails, fk stays null and is still
                // converted and added.
                var fk = foreignKeyHolder.GetForeignKey(foreignField, modelValue);
                if (fk == null)
                {
                    if (foreignField.Coalesce != null)
                    {
                        foreach (var coalesce in foreignField.Coalesce)
                        {
                            fk = foreignKeyHolder.GetForeignKey(coalesce, modelValue);
                            if (fk != null)
                            {
                                break;
                            }
                        }
                    }
                }
                cloned.Value = SqlValueHelper.GetStringValue(fk);
                AddFieldToJob(job, cloned);
            }
            yield return job;
        }


        protected virtual void AddFieldToJob(Job job, Models.Field.ForeignField field)
        {
            // Copies the resolved value and the field name onto every coalesce entry of the added
            // field.
            if (field.Coalesce != null)
            {
                foreach (var coalesce in field.Coalesce)
                {
                    coalesce.Value = field.Value;
                    coalesce.Name = field.Name;
                }
            }
            job.ForeignFields.Add(field);
        }
        protected virtual void AddFieldToJob(Job job, Models.Field.Field field)
        {
            // Only mandatory fields that are null, empty or whitespace get the default value.
            // Optional blank fields are added as they are.
            if (string.IsNullOrWhiteSpace(field.Value) && field.IsMandatory)
            {
                field.Value = field.GetStringDefaultValue();
            }
            job.Fields.Add(field);
        }
    }
}
