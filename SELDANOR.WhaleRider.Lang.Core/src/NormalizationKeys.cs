/*
 * String constants, each the upper-cased member name with its words split by underscores, e.g.
 * FreezeIndicatorsItem gives FREEZE_INDICATORS_ITEM. As const fields their values are copied into
 * calling assemblies at build time, so changing one needs those callers rebuilt.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Normalization keys
/// </summary>
public static class NormalizationKeys
{
    public const string Root = "ROOT";
    public const string Criteria = "CRITERIA";
    public const string Indicators = "INDICATORS";
    public const string IndicatorsItem = "INDICATORS_ITEM";
    public const string Signals = "SIGNALS";
    public const string Steps = "STEPS";
    public const string StepsItem = "STEPS_ITEM";
    public const string Args = "ARGS";
    public const string Name = "NAME";
    public const string Type = "TYPE";
    public const string Domain = "DOMAIN";
    public const string Filter = "FILTER";
    public const string Measurement = "MEASUREMENT";
    public const string Is = "IS";
    public const string If = "IF";
    public const string FreezeIndicatorsItem = "FREEZE_INDICATORS_ITEM";
}
