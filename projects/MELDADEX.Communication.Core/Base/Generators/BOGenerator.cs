/*
 * Turns a rule-defined business object into an ordered job collection. OnGenerateJob validates the
 * parameters, and UpdateJobs expands each configured job through subclass hooks for parameters and
 * mapping, recursing into linked jobs and adding clean and circular-reference jobs. It then
 * repeatedly collects the prerequisites that foreign keys point to and builds jobs for them,
 * placing those jobs ahead of the jobs that depend on them. JobCached and PrerequisiteCached
 * persist across calls on the same instance, so a SyncKey or prerequisite seen earlier is reused
 * rather than produced again. Dispose clears JobCached and then runs the OnDispose hook.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;

namespace MELDADEX.Communication.Core.Base.Generators;

public abstract partial class BOGenerator : IDisposable
{
    #region Extend Methods

    #region InternalMethods

    /// <summary>
    /// This subclass hook turns one parameter object into zero or more jobs for the template.
    /// BuildJobCollection uses each job's SyncKey as a dictionary key, so a null SyncKey would make
    /// that lookup throw.
    /// </summary>
    protected abstract IEnumerable<Job> MapJob(JobTemplate template, object model);

    /// <summary>
    /// This hook expands the caller's parameters for one configured job, and each yielded object is
    /// mapped once against that job's template.
    /// </summary>
    protected abstract IEnumerable<object> GetJobParameters(Job job, object[] parameters);

    /// <summary>
    /// Returning an empty array skips linked-job generation for this result job.
    /// </summary>
    protected abstract object[] GetLinkedParams(Job resultJob, JobCollection linkedJobs, IEnumerable<JobTemplate> jobTemplates, object[] parameters);

    /// <summary>
    /// The returned parameters feed both template-based prerequisite jobs and rule-file
    /// prerequisites in BuildPrerequisiteJobs.
    /// </summary>
    protected abstract object [] GetPrerequisiteParam(Prerequisite prerequisite);

    #endregion

    #region Virtual

    /// <summary>
    /// Builds the sync key from the template and the current row, and returns a copy of the cached
    /// job when that key was already seen. Adding to the cache happens in BuildJobCollection, not
    /// here.
    /// </summary>
    protected virtual Job MapJob(JobTemplate template, SqlDataReader reader)
    {
        var syncKey = JobHelper.BuildSyncKey(template, reader);

        // A Clone is handed back, so the caller's property changes apply to that copy and not to
        // the cache entry.
        if (JobCached.ContainsKey(syncKey))
        {
            // Found in cache, return it.
            return JobCached[syncKey].Clone() as Job;
        }

        var result = MapSingleJob(template, reader);
        result.SyncKey = syncKey;

        return result;
    }

    /// <summary>
    /// For every configured job, each parameter object is mapped against the template with the same
    /// exact name. Per-call settings from the configured job are then stamped onto each mapped job
    /// before OnVerifyJob runs and the job is collected.
    /// </summary>
    protected virtual JobCollection BuildJobCollection(IEnumerable<Job> jobs, IEnumerable<JobTemplate> jobTemplates, JobOperation jobOperation, object[] parameters)
    {
        var result = new JobCollection();
        foreach (var job in jobs)
        {
            var paramsEnumerated = GetJobParameters(job, parameters);

            foreach (var param in paramsEnumerated)
            {
                // Collect Template
                var template = jobTemplates.FirstOrDefault(o => o.Name == job.Name);
                // This is reached only when the job yields at least one parameter, so a job with
                // no parameters is skipped without any template check.
                if (template == null)
                    throw new Exception($"Don't find template for table \"{job.Name}\"");

                // Map Job
                foreach (var resultJob in MapJob(template, param))
                {
                    // Only the first job mapped for a SyncKey is cached. It is cloned before
                    // Operation, IsMandatory and CustomBulkUpdateQuery are overwritten below, so
                    // later cache hits start from the mapped state.
                    if (!JobCached.ContainsKey(resultJob.SyncKey))
                    {
                        JobCached.Add(resultJob.SyncKey, resultJob.Clone() as Job);
                    }

                    // Overwrite Operation
                    resultJob.Operation = job.Operation;
                    // For example, a configured Operation of None with a call operation of Insert
                    // gives Insert, while a configured Delete stays Delete whatever the call
                    // operation is.
                    if (resultJob.Operation == JobOperation.None)
                        resultJob.Operation = jobOperation;

                    resultJob.IsMandatory = job.IsMandatory;
                    resultJob.CustomBulkUpdateQuery = job.CustomBulkUpdateQuery;

                    // This subclass hook sees each finished job before it is collected, and the
                    // base version does nothing.
                    OnVerifyJob(resultJob);

                    result.Add(resultJob);
                }
            }
        }

        return result;
    }

    protected virtual void OnVerifyJob(Job resultJob)
    {
    }

    protected virtual void OnDispose()
    {
    }

    protected virtual BusinessObject OnGenerateJob(BusinessObject businessObject, JobOperation jobOperation, Destination originalSource, string moduleName, object[] parameters)
    {
        // An override of ValidateParameters that returns false stops generation before any job is
        // built.
        if (!ValidateParameters(parameters))
            throw new Exception("Parameters are not correct.");

        // Generate All Jobs
        var updatedJobs = UpdateJobs(businessObject.Jobs, businessObject.JobTemplates, jobOperation, parameters);

        // Update Jobs based on Prerequisite
        var updatedJobsTotal = updatedJobs;
        // After the loop this holds only the last batch returned by GetPrerequisite, not the
        // accumulated set. When the loop ends because no new prerequisites were found, it is
        // empty.
        var updatedPrerequisite = new PrerequisiteCollection();
        // Each pass looks only at the jobs built in the previous pass, with the first pass using
        // all generated jobs, so a chain like A needs B needs C resolves one level per pass.
        // GetPrerequisite returns only prerequisites not yet in PrerequisiteCached, and this is
        // what lets the loop stop once nothing new appears. The loop always exits through one of
        // the two breaks.
        do
        {
            // Get Parameters from Prerequisite
            updatedPrerequisite = GetPrerequisite(updatedJobsTotal, businessObject.Prerequisites);

            if (updatedPrerequisite.Count == 0)
                break;

            // Generate Prerequisite
            updatedJobsTotal = BuildPrerequisiteJobs(updatedPrerequisite, originalSource, businessObject.JobTemplates, Path.GetDirectoryName(businessObject.RuleFilePath));

            if (updatedJobsTotal.Count == 0)
                break;

            // Each prerequisite job is inserted at index 0, so prerequisite jobs end up at the
            // front of updatedJobs, ahead of the jobs that need them.
            updatedJobsTotal.Reverse();
            // Update existing jobs
            foreach (var job in updatedJobsTotal)
            {
                // A prerequisite job replaces any existing job with the same Operation and
                // SyncKey, so that row moves to the front instead of appearing twice. ToList takes
                // a snapshot so the removal does not disturb the enumeration.
                foreach (var existingJob in updatedJobs.Where(o=> o.Operation == job.Operation && o.SyncKey == job.SyncKey).ToList())
                {
                    updatedJobs.Remove(existingJob);
                }

                updatedJobs.Insert(0, job);
            }
        } while (updatedJobsTotal.Count > 0);

        // A new BusinessObject is returned rather than the input being changed. It carries the
        // compressed current stack trace and the entry assembly version, and OriginalSource stores
        // the caller's Destination as its integer value.
        var result = new BusinessObject
        {
            Jobs = updatedJobs,
            ModuleName = string.IsNullOrWhiteSpace(moduleName) ? businessObject.ModuleName : moduleName, // Overwrite ModuleName as needed
            StackTrace = DataStringHelper.Compress(Environment.StackTrace),
            BuildVersion = AssemblyVersion,
            Prerequisites = updatedPrerequisite,
            Name = businessObject.Name,
            Destination = businessObject.Destination, // Use configured Destination at Rules
            OriginalSource = (int)originalSource,
            BatchMode = businessObject.BatchMode,
            AllowReorderJobs = businessObject.AllowReorderJobs,
            IsForwardedJob = businessObject.IsForwardedJob
        };

        return result;
    }

    /// <summary>
    /// The base version accepts any parameters, including none.
    /// </summary>
    protected virtual bool ValidateParameters(params object[] parameters)
    {
        // Must be override to proper validate
        return true;
    }

    /// <summary>
    /// Builds the jobs and then, for each result, finds its configured job to expand that job's
    /// linked jobs recursively. Clean jobs for linked collections are added ahead of them, and
    /// circular foreign keys are split off last.
    /// </summary>
    protected virtual JobCollection UpdateJobs(IEnumerable<Job> jobs, IEnumerable<JobTemplate> jobTemplates, JobOperation jobOperation, params object[] parameters)
    {
        var result = BuildJobCollection(jobs, jobTemplates, jobOperation, parameters);

        foreach (var resultJob in result)
        {
            // Unlike the exact-name template lookup, this match ignores case on both Name and
            // Table. When several configured jobs share them, the first one supplies LinkedJobs.
            var job = jobs.FirstOrDefault(o => string.Equals(resultJob.Name, o.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(resultJob.Table, o.Table, StringComparison.InvariantCultureIgnoreCase));

            // Every returned job leaves with a non-null LinkedJobs, even when it has no linked
            // jobs.
            if (resultJob.LinkedJobs == null)
                resultJob.LinkedJobs = new JobCollection();

            if (job == null || job.LinkedJobs == null || job.LinkedJobs.Count == 0)
                continue;

            var linkedParameters = GetLinkedParams(resultJob, job.LinkedJobs, jobTemplates, parameters);

            if (linkedParameters.Length == 0)
                continue;

            // Avoid Create LinkedJob because CleanJob will be Created after MainJob.
            var linkedJobOperation = jobOperation == JobOperation.Delete ? JobOperation.Update : JobOperation.Clean;
            // The chosen operation only applies to linked jobs whose configured Operation is None,
            // because BuildJobCollection keeps any other configured value. For example, a Delete
            // call expands such linked jobs as Update, and any other call, Insert included,
            // expands them as Clean.
            var updateLinkedJobs = UpdateJobs(job.LinkedJobs, jobTemplates, linkedJobOperation, linkedParameters);
            
            //  Add CleanJob after update or delete this Job
            if (resultJob.Operation == JobOperation.Update || resultJob.Operation == JobOperation.InsertOrUpdate || resultJob.Operation == JobOperation.Delete)
            {
                // Add CleanJob for Linked Job if exists
                foreach (var linkedJob in job.LinkedJobs.Where(o =>o.AutoRecreateCollection || o.Operation == JobOperation.Clean))
                {
                    // Clean jobs are made only for linked jobs flagged AutoRecreateCollection or
                    // configured as Clean, and only when the parent's final operation is Update,
                    // InsertOrUpdate or Delete.
                    var linkedTemplate = jobTemplates.FirstOrDefault(o => o.Name == linkedJob.Name);

                    // The linked template's foreign field that references the parent's table tells
                    // which parent column to copy. Without such a field, no clean job is made for
                    // that linked job.
                    var linkedField = linkedTemplate.ForeignFields?.FirstOrDefault(o => o.ReferenceTable == job.Table);

                    if (linkedField != null)
                    {
                        // For example, parent table Order with field Id equal to 42, and a linked
                        // template whose foreign field references Order.Id, gives a clean job
                        // whose only foreign field carries the value 42.
                        var linkedFieldOfResultJob = resultJob.Fields.FirstOrDefault(o => o.Name == linkedField.ReferenceColumn);

                        if (linkedFieldOfResultJob != null)
                        {
                            // The clone lets this parent's value be set without changing the
                            // foreign field stored in the template.
                            linkedField = linkedField.Clone() as ForeignField;
                            linkedField.Value = linkedFieldOfResultJob.Value;

                            var cleanJob = new Job
                            {
                                Name = linkedJob.Name,
                                Table = linkedJob.Table,
                                Operation = JobOperation.Clean,
                                Fields = new FieldCollection(),
                                ForeignFields = new ForeignFieldCollection
                                {
                                    linkedField
                                }
                            };

                            // Inserting at index 0 puts the clean jobs before the recursively
                            // built linked jobs, and several clean jobs end up in reverse of their
                            // configured order.
                            updateLinkedJobs.Insert(0, cleanJob);
                        }
                    }
                }
            }

            resultJob.LinkedJobs.AddRange(updateLinkedJobs);

            // This runs after the linked jobs are attached, because it compares the parent's
            // foreign fields against their tables.
            DetectCircularRef(resultJob);
        }

        return result;
    }

    /// <summary>
    /// Foreign fields of the parent that reference a table among its linked jobs are moved into a
    /// separate mandatory Update job on the parent's table. That job is keyed Circular plus the
    /// parent SyncKey and appended after the other linked jobs.
    /// </summary>
    protected virtual void DetectCircularRef(Job resultJob)
    {
        var circularJob = new Job
        {
            Table = resultJob.Table,
            IsMandatory = true,
            Name = $"Circular Reference for {resultJob.Name}",
            Operation = JobOperation.Update,
            SyncKey = $"Circular{resultJob.SyncKey}",
            Fields = new FieldCollection(),
            ForeignFields = new ForeignFieldCollection()
        };

        // ToList takes a snapshot so fields can be removed from resultJob.ForeignFields inside the
        // loop.
        foreach (var foreignField in resultJob.ForeignFields.ToList())
        {
            if (resultJob.LinkedJobs.Any(o => o.Table == foreignField.ReferenceTable))
            {
                resultJob.ForeignFields.Remove(foreignField);
                circularJob.ForeignFields.Add(foreignField);
            }
        }

        // The extra job is added only when at least one foreign field was moved, and it copies
        // only the parent fields flagged IsSyncKey.
        if (circularJob.ForeignFields.Count > 0)
        {
            foreach (var field in resultJob.Fields.Where(o => o.IsSyncKey))
            {
                circularJob.Fields.Add((Field)field.Clone());
            };
            resultJob.LinkedJobs.Add(circularJob);
        }
    }

    /// <summary>
    /// Matches the job's filled foreign fields against configured prerequisites by table and
    /// column, creating one prerequisite per referenced value. It then recurses into linked jobs
    /// with this job as mainJob.
    /// </summary>
    protected virtual PrerequisiteCollection GetPrerequisite(Job job, PrerequisiteCollection refPrerequisites, Job mainJob)
    {
        var result = new PrerequisiteCollection();

        // Coalesce entries are added only from foreign fields that have a value, and the entries
        // themselves are not filtered for blank values.
        var refPrerequisitesJobs = job.ForeignFields.Where(i => !string.IsNullOrWhiteSpace(i.Value));
        refPrerequisitesJobs = refPrerequisitesJobs.Concat(refPrerequisitesJobs.Where(o => o.Coalesce != null).SelectMany(o=> o.Coalesce));
        if (refPrerequisitesJobs != null && refPrerequisitesJobs.Any())
        {
            foreach (var refPrerequisite in refPrerequisites)
            {
                // Load Ref if field was informed in Job
                foreach (var foreignField in refPrerequisitesJobs.Where(o => o.ReferenceTable == refPrerequisite.Table && o.ReferenceColumn == refPrerequisite.Column))
                {
                    // if use this prerequisite to load itself skip to avoid infinite loop
                    if (mainJob != null && mainJob.Table == foreignField.ReferenceTable && mainJob.Fields.Any(f => f.Name == foreignField.ReferenceColumn && f.Value == foreignField.Value))
                    {
                        // this FK Field is used to define Prerequisite, don't need insert this work.
                        continue;
                    }

                    // One configured prerequisite can yield several of these, one for each
                    // distinct table, column and value that is referenced.
                    var requisite = refPrerequisite.Clone() as Prerequisite;
                    requisite.MainJobs = new List<string> {job.SyncKey};
                    requisite.Table = foreignField.ReferenceTable;
                    requisite.Column = foreignField.ReferenceColumn;
                    requisite.Value = foreignField.Value;

                    // A key already cached, from this call or an earlier one on the instance, only
                    // gains this job's SyncKey and is not returned again. The cached object is the
                    // same instance that was returned the first time, so that earlier result also
                    // sees the added SyncKey.
                    var keyPrerequisite = requisite.ToString();
                    if (PrerequisiteCached.ContainsKey(keyPrerequisite))
                    {
                        if (!PrerequisiteCached[keyPrerequisite].MainJobs.Contains(job.SyncKey))
                        {
                            PrerequisiteCached[keyPrerequisite].MainJobs.Add(job.SyncKey);
                        }
                    }
                    else
                    {
                        PrerequisiteCached[keyPrerequisite] = requisite;
                        result.Add(requisite);
                    }
                }
            }
        }

        // Linked jobs are scanned with this job as mainJob, so a linked job's foreign key pointing
        // back to this job's own key value is skipped.
        if (job.LinkedJobs != null && job.LinkedJobs.Count > 0)
        {
            result.AddRange(GetPrerequisite(job.LinkedJobs, refPrerequisites, job));
        }

        return result;
    }

    protected PrerequisiteCollection GetPrerequisite(JobCollection jobs, PrerequisiteCollection refPrerequisites, Job mainJob)
    {
        var result = new PrerequisiteCollection();

        // Jobs with the Delete operation contribute no prerequisites, and neither do their linked
        // jobs.
        foreach (var job in jobs.Where(o => o.Operation != JobOperation.Delete))
        {
            result.AddRange(GetPrerequisite(job, refPrerequisites, mainJob));
        }

        return result;
    }

    #endregion Virtual

    #endregion

    #region Public Methods

    /// <summary>
    ///     Get all Prerequisites that must be insert.
    /// </summary>
    /// <param name="jobs"></param>
    /// <param name="refPrerequisites"></param>
    /// <returns></returns>
    public PrerequisiteCollection GetPrerequisite(JobCollection jobs, PrerequisiteCollection refPrerequisites)
    {
        // Passing a null mainJob means no self-reference skip applies at the top level.
        return GetPrerequisite(jobs, refPrerequisites, null);
    }
    
    /// <summary>
    ///     Get all Prerequisites that must be insert.
    /// </summary>
    /// <param name="job"></param>
    /// <param name="refPrerequisites"></param>
    /// <returns></returns>
    public PrerequisiteCollection GetPrerequisite(Job job, PrerequisiteCollection refPrerequisites)
    {
        return GetPrerequisite(job, refPrerequisites, null);
    }


    /// <summary>
    /// Handles only prerequisites flagged IncludeInJob. Those with a TablePrerequisite template
    /// become stub jobs built together at the end, and the others load a whole rule file and
    /// generate it as an Insert.
    /// </summary>
    public virtual JobCollection BuildPrerequisiteJobs(PrerequisiteCollection prerequisites, Destination originalSource, JobTemplateCollection jobTemplates, string ruleFileFolder)
    {
        var result = new JobCollection();

        var prerequisitesJobs = new List<Job>();
        var prerequisitesTemplates = new List<JobTemplate>();
        // Parameters from all template-based prerequisites are flattened into one array and passed
        // together to UpdateJobs, where GetJobParameters decides how each stub job uses them.
        var prerequisitesQueryParams = new List<object>();

        // Get only prerequisite flagged on first level
        foreach (var prerequisite in prerequisites.Where(o => o.IncludeInJob))
        {
            // Check if there is template for this table
            var template = jobTemplates.FirstOrDefault(o => o.Name == prerequisite.Table + "Prerequisite");

            // Otherwise the rule file is named after Path, or after Table when Path is blank. For
            // example, table Customer with a blank Path and no CustomerPrerequisite template loads
            // Customer.xml from the rule folder.
            if (template != null)
            {
                prerequisitesJobs.Add(new Job
                {
                    Name = prerequisite.Table + "Prerequisite",
                    Table = prerequisite.Table,
                    RelatedJobs = prerequisite.MainJobs.ToList()
                });
                prerequisitesTemplates.Add(template);
                prerequisitesQueryParams.AddRange(GetPrerequisiteParam(prerequisite));
            }
            else
            {
                // Load a Full Rule from rule file
                var preRuleFile = Path.Combine(ruleFileFolder, (string.IsNullOrWhiteSpace(prerequisite.Path) ? prerequisite.Table : prerequisite.Path) + ".xml");

                // Check if RuleFile was defined to load a Prerequisite Rule
                var configuration = GenerateJob(preRuleFile, JobOperation.Insert, originalSource, GetPrerequisiteParam(prerequisite));

                // The nested GenerateJob runs the whole pipeline, its own prerequisite loop
                // included, with the same instance caches. Any resulting job that names no related
                // jobs is tied to the jobs that needed this prerequisite.
                foreach (var job in configuration.Jobs)
                {
                    if (job.RelatedJobs.Count == 0)
                        job.RelatedJobs.AddRange(prerequisite.MainJobs);
                }

                result.AddRange(configuration.Jobs);
            }
        }

        // Template-based prerequisite jobs are placed after all rule-file jobs in the result.
        result.AddRange(UpdateJobs(prerequisitesJobs, prerequisitesTemplates, JobOperation.Insert, prerequisitesQueryParams.ToArray()));

        return result;
    }

    public BusinessObject GenerateJob(string ruleFile, JobOperation jobOperation, Destination originalSource, params object[] parameters)
    {
        // An empty module name makes OnGenerateJob keep the rule file's own ModuleName.
        return GenerateJob(ruleFile, jobOperation, originalSource, string.Empty, parameters);
    }

    /// <summary>
    ///     Generate a job of Business Object
    /// </summary>
    /// <param name="ruleFile"></param>
    /// <param name="jobOperation"></param>
    /// <param name="originalSource"></param>
    /// <param name="moduleName"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    private BusinessObject GenerateJob(string ruleFile, JobOperation jobOperation, Destination originalSource, string moduleName, params object[] parameters)
    {
        var businessObject = BusinessObject.ProcessRuleFile(ruleFile);
        return GenerateJob(businessObject, jobOperation, originalSource, moduleName, parameters);
    }

    /// <summary>
    ///     Generate a job of Business Object
    /// </summary>
    /// <param name="businessObject"></param>
    /// <param name="jobOperation"></param>
    /// <param name="originalSource"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public BusinessObject GenerateJob(BusinessObject businessObject, JobOperation jobOperation, Destination originalSource, params object[] parameters)
    {
        // The business object's own ModuleName is passed through unchanged.
        return OnGenerateJob(businessObject, jobOperation, originalSource, businessObject.ModuleName, parameters);
    }

    /// <summary>
    ///     Generate a job of Business Object
    /// </summary>
    /// <param name="businessObject"></param>
    /// <param name="jobOperation"></param>
    /// <param name="originalSource"></param>
    /// <param name="moduleName"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    private BusinessObject GenerateJob(BusinessObject businessObject, JobOperation jobOperation, Destination originalSource, string moduleName, params object[] parameters)
    {
        return OnGenerateJob(businessObject, jobOperation, originalSource, moduleName, parameters);
    }

    /// <summary>
    ///     Generate a job of Business Object
    /// </summary>
    /// <param name="ruleFile"></param>
    /// <param name="jobOperation"></param>
    /// <param name="originalSource"></param>
    /// <param name="parameters"></param>
    public void GenerateJson(string ruleFile, JobOperation jobOperation, Destination originalSource, params object[] parameters)
    {
        var businessObject = BusinessObject.ProcessRuleFile(ruleFile);
        GenerateJson(businessObject, jobOperation, originalSource, parameters);
    }
    
    /// <summary>
    ///     Generate a job of Business Object
    /// </summary>
    /// <param name="ruleFile"></param>
    /// <param name="jobOperation"></param>
    /// <param name="originalSource"></param>
    /// <param name="moduleName"></param>
    /// <param name="parameters"></param>
    private void GenerateJson(string ruleFile, JobOperation jobOperation, Destination originalSource, string moduleName, params object[] parameters)
    {
        var businessObject = BusinessObject.ProcessRuleFile(ruleFile);
        GenerateJson(businessObject, jobOperation, originalSource, moduleName, parameters);
    }

    /// <summary>
    ///     Generate a job of Business Object
    /// </summary>
    /// <param name="businessObject"></param>
    /// <param name="jobOperation"></param>
    /// <param name="originalSource"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public string GenerateJson(BusinessObject businessObject, JobOperation jobOperation, Destination originalSource, params object[] parameters)
    {
        return GenerateJson(businessObject, jobOperation, originalSource, businessObject.ModuleName, parameters);
    }

    /// <summary>
    ///     Generate a job of Business Object
    /// </summary>
    /// <param name="businessObject"></param>
    /// <param name="jobOperation"></param>
    /// <param name="originalSource"></param>
    /// <param name="moduleName"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    private string GenerateJson(BusinessObject businessObject, JobOperation jobOperation, Destination originalSource, string moduleName, params object[] parameters)
    {
        // This serializes the generated BusinessObject, not the input, so the JSON includes
        // prerequisite jobs, the build version and the compressed stack trace.
        var result = GenerateJob(businessObject, jobOperation, originalSource, moduleName, parameters);
        var jsonText = DataStringHelper.SerializeBusinessObject(result);

        return jsonText;
    }

    /// <summary>
    ///     Get prerequisite of Jobs and map job.
    /// </summary>
    /// <param name="job"></param>
    /// <param name="originalBo"></param>
    /// <param name="originalSource"></param>
    /// <returns></returns>
    public JobCollection GetPrerequisiteJobs(Job job, BusinessObject originalBo, Destination originalSource)
    {
        // This reuses the instance's PrerequisiteCached, so prerequisites already found by earlier
        // calls are not built again.
        var prerequisite = GetPrerequisite(job, originalBo.Prerequisites);

        return BuildPrerequisiteJobs(prerequisite, originalSource, originalBo.JobTemplates, Path.GetDirectoryName(originalBo.RuleFilePath));
    }

    public void Dispose()
    {
        // JobCached is emptied here, while PrerequisiteCached is not touched by this method
        // itself.
        JobCached.Clear();
        OnDispose();
    }

    #endregion Public Methods
}
