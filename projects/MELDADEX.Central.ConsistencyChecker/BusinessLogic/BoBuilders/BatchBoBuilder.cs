/*
 * Reuses the int-ID batch building unchanged, adding no behaviour.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders
{
    public class BatchBoBuilder : NumberBoBuilder
    {
    }
}
