/*
 * Defines the numbered head-office configuration flags: each short constant is a byte position,
 * and each static option object pairs one position with its starting value. The constants feed the
 * option objects, and the Options list gathers all nine objects so callers can walk every flag in
 * one loop. The list order does not follow the positions, so an index into the list is not a
 * position.
 */
using System.Collections.Generic;

namespace MELDADEX.Central.Communication.Configuration;

public static class CentralConfigurationOptions
{

    /// <summary>
    /// Positions run from 3 to 11 with no gaps or repeats, and each constant is used by exactly one
    /// option object below.
    /// </summary>
    public const short USE_VALUE_ADDED_TAX = 3;
    public const short WKSH_304_DOES_NOT_CHANGE_CENTRAL_DATA = 4;
    public const short CALCULATE_CENTRAL_ITEM_COST_AS_WEIGHTED_AVERAGE = 5;
    public const short WKSH_351_DOES_NOT_CHANGE_CENTRAL_DATA = 6;
    public const short SHOW_ORDERING_DETAILS_ON_WKSH330_340 = 7;
    public const short SHOW_PREVIOUSLY_DEFINED_SUB_DESCRIPTIONS = 8;
    public const short CENTRAL_DONT_OVERRIDE_ITEM_DISCOUNT = 9;
    public const short CENTRAL_DONT_OVERRIDE_ITEM_BLOCKSALES = 10;
    /// <summary>
    /// Position 11 is the highest, yet its option appears third in Options, between positions 4 and
    /// 5.
    /// </summary>
    public const short WKSH_308_USES_CURRENT_CENTRAL_DATA = 11;

    /// <summary>
    /// Unlike the other options, Value is not set here, so it keeps whatever default
    /// CentralConfigurationOption gives it.
    /// </summary>
    public static readonly CentralConfigurationOption UseValueTax = new() { BytePosition = CentralConfigurationOptions.USE_VALUE_ADDED_TAX };
    public static readonly CentralConfigurationOption WS304DoesNotChangeCentralData = new() { BytePosition = CentralConfigurationOptions.WKSH_304_DOES_NOT_CHANGE_CENTRAL_DATA, Value = false };
    public static readonly CentralConfigurationOption CalculateCentralItemCostAsWeightedAverage = new() { BytePosition = CentralConfigurationOptions.CALCULATE_CENTRAL_ITEM_COST_AS_WEIGHTED_AVERAGE, Value = false };
    public static readonly CentralConfigurationOption WS351DoesNotChangeCentralData = new() { BytePosition = CentralConfigurationOptions.WKSH_351_DOES_NOT_CHANGE_CENTRAL_DATA, Value = false };
    public static readonly CentralConfigurationOption ShowOrderingDetailsOnWKSH330_340 = new() { BytePosition = CentralConfigurationOptions.SHOW_ORDERING_DETAILS_ON_WKSH330_340, Value = true };
    public static readonly CentralConfigurationOption ShowPreviouslyDefinedSubDescriptions = new() { BytePosition = CentralConfigurationOptions.SHOW_PREVIOUSLY_DEFINED_SUB_DESCRIPTIONS, Value = false };
    public static readonly CentralConfigurationOption WS308UsesCurrentDataInCentralDatabase = new() { BytePosition = CentralConfigurationOptions.WKSH_308_USES_CURRENT_CENTRAL_DATA, Value = false };
    public static readonly CentralConfigurationOption DontOverrideItemDiscount = new() { BytePosition = CentralConfigurationOptions.CENTRAL_DONT_OVERRIDE_ITEM_DISCOUNT, Value = false };
    public static readonly CentralConfigurationOption DontOverrideItemBlockSales = new() { BytePosition = CentralConfigurationOptions.CENTRAL_DONT_OVERRIDE_ITEM_BLOCKSALES, Value = false };


    /// <summary>
    /// Built from the fields above during static initialization, which runs in textual order;
    /// declaring this list before those fields would fill it with nulls.
    /// </summary>
    public readonly static List<CentralConfigurationOption> Options =
    [
        CentralConfigurationOptions.UseValueTax,
        CentralConfigurationOptions.WS304DoesNotChangeCentralData,
        CentralConfigurationOptions.WS308UsesCurrentDataInCentralDatabase,
        CentralConfigurationOptions.CalculateCentralItemCostAsWeightedAverage,
        CentralConfigurationOptions.WS351DoesNotChangeCentralData,
        CentralConfigurationOptions.ShowOrderingDetailsOnWKSH330_340,
        CentralConfigurationOptions.ShowPreviouslyDefinedSubDescriptions,
        CentralConfigurationOptions.DontOverrideItemBlockSales,
        CentralConfigurationOptions.DontOverrideItemDiscount
    ];
}
