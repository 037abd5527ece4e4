/*
 * Maps one SqlDataReader row onto a new Job shaped by a JobTemplate, and declares the per-instance
 * job and prerequisite caches that the generator's mapping and prerequisite methods share.
 * Template fields are cloned before row values are set on them.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Communication.Core.Base.Generators;

public abstract partial class BOGenerator
{
    /// <summary>
    /// Plain fields read the column with the same name, and foreign fields read that name prefixed
    /// with FK_, so foreign field CustomerId reads column FK_CustomerId.
    /// </summary>
    public static Job MapSingleJob(JobTemplate template, SqlDataReader reader)
    {
        var job = new Job
        {
            Table = template.Table,
            Name = template.Name,
            Fields = new FieldCollection(),
            ForeignFields = new ForeignFieldCollection()
        };

        foreach (var item in template.Fields)
        {
            var field = item.Clone() as Field;
            field.Value = SqlValueHelper.GetStringValue(reader[field.Name]);

            // Blank mandatory values get the field's default, while blank optional values stay
            // blank.
            if (string.IsNullOrWhiteSpace(field.Value) && field.IsMandatory)
            {
                field.Value = FieldExtensions.GetStringDefaultValue(field);
            }

            job.Fields.Add(field);
        }

        foreach (var item in template.ForeignFields)
        {
            var field = item.Clone() as ForeignField;
            field.Value = SqlValueHelper.GetStringValue(reader[$"FK_{field.Name}"]);
            job.ForeignFields.Add(field);

            if (field.Coalesce != null)
            {
                // Sync Coalesce with Current Field
                foreach (var coalesce in field.Coalesce)
                {
                    coalesce.Value = field.Value;
                    coalesce.Name = field.Name;
                }
            }
        }

        return job;
    }

    /// <summary>
    /// BuildJobCollection fills this cache, keyed by SyncKey.
    /// </summary>
    protected Dictionary<string, Job> JobCached { get; } = new Dictionary<string, Job>();
    protected Dictionary<string, Prerequisite> PrerequisiteCached { get; } = new Dictionary<string, Prerequisite>();
}
