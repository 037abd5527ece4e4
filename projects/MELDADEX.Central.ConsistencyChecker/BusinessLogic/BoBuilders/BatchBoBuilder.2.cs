/*
 * Builds JSON for integer-keyed business objects the same way as NumberBoBuilder, except that each
 * generated job is tagged JobOperation.SelectBatch instead of the inherited SelectPush.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders
{
    public class BatchBoBuilder : NumberBoBuilder
    {

        protected override string OnGenerateJson(SqlBOGenerator generator, NumberBoWorkerData workerData, int id)
        {

            string query = this.OnBuildQuery(workerData, id);
            // The generator is given a fresh clone for each ID rather than the shared OriginalBo
            // itself.
            BusinessObject newInstance = (BusinessObject)workerData.OriginalBo.Clone();
            return generator.GenerateJson(newInstance, JobOperation.SelectBatch, Destination.Central, query);

        }
    }
}
