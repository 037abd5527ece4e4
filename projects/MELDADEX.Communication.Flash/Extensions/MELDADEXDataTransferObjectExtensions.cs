/*
 * Moves typed flash packages in and out of the generic transfer object. The package body travels
 * as a JSON string, while its id, type, sending service and destinations are copied into the
 * transfer object's own fields. SerializePackage fills those fields and DeserializePackage copies
 * them back onto the parsed package. GetDestination rebuilds the target from the store id or from
 * the forwarded list.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Extensions;

public static class MELDADEXDataTransferObjectExtensions
{
	public static T? DeserializePackage<T>(this IRMHDataTransferObject meldadexDTO) where T : MELDADEXFlashDTOPackageBase
	{
		var package = JsonConvert.DeserializeObject<T>(meldadexDTO.Package);
		// The header fields are set from the transfer object after parsing, so they override
		// whatever the JSON body held for them.
		if (package != null)
		{
			package.PackageId = meldadexDTO.PackageId;
			package.PackageType = meldadexDTO.PackageType;
			package.FromService = meldadexDTO.FromServiceID;
			package.FromDestination = new Destination(meldadexDTO.FromDestination);
		}

		return package;
	}

	public static IRMHDataTransferObject SerializePackage<T>(this T package) where T : MELDADEXFlashDTOPackageBase
	{
		var meldadexDto = new MELDADEXDataTransferObject();
		// Passing typeof(T) serializes the package as its declared type T.
		meldadexDto.Package = JsonConvert.SerializeObject(package, typeof(T), Formatting.None, new JsonSerializerSettings());
		meldadexDto.PackageId = package.PackageId;
		meldadexDto.PackageType = package.PackageType;
		meldadexDto.FromServiceID = package.FromService;
		meldadexDto.FromDestination = package.FromDestination.StoreID;
		meldadexDto.Destination = package.ToDestination.StoreID;
		// The Destination field holds only a store id. A multi-target destination is also stored
		// whole as JSON in ForwardDestinations, which GetDestination reads back.
		if (!package.ToDestination.IsSingleDestination)
		{
			meldadexDto.ForwardDestinations = JsonConvert.SerializeObject(package.ToDestination);
		}

		return meldadexDto;
	}

	public static Destination GetDestination(this IRMHDataTransferObject meldadexDTO)
	{
		var destination = new Destination(meldadexDTO.Destination);
		// If ForwardDestinations is blank, the destination built from the store id is returned
		// even when it is not single.
		if (destination.IsSingleDestination || string.IsNullOrWhiteSpace(meldadexDTO.ForwardDestinations))
		{
			return destination;
		}

		destination = JsonConvert.DeserializeObject<Destination>(meldadexDTO.ForwardDestinations);

		return destination;
	}
}
