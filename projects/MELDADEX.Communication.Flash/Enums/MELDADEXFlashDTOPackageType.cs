/*
 * Defines the flash package types as fixed numeric codes cast to the framework's package type.
 * Codes 11–15 cover business-object notify, request, receive and feedback. Codes 21–23 cover the
 * handshake, the configuration update and the status update.
 */
using MELDADEX.Framework.Enums;

namespace MELDADEX.Communication.Flash.Enums;

public class MELDADEXFlashDTOPackageType : MELDADEXDataTransferObjectPackageType
{
	public MELDADEXFlashDTOPackageType()
		: base()
	{
	}

	/// <summary>
	/// SerializePackage and DeserializePackage copy these values into and out of the transfer
	/// object's PackageType, so changing a number changes what is sent and how a received package
	/// is matched.
	/// </summary>
	public static readonly MELDADEXDataTransferObjectPackageType NotifyNewBO = (MELDADEXDataTransferObjectPackageType)11;

	public static readonly MELDADEXDataTransferObjectPackageType RequestNewBO = (MELDADEXDataTransferObjectPackageType)12;

	public static readonly MELDADEXDataTransferObjectPackageType ReceiveNewBO = (MELDADEXDataTransferObjectPackageType)13;

	public static readonly MELDADEXDataTransferObjectPackageType FeedbackBoStatus = (MELDADEXDataTransferObjectPackageType)14;

	public static readonly MELDADEXDataTransferObjectPackageType FeedbackBoGroupStatus = (MELDADEXDataTransferObjectPackageType)15;

	/// <summary>
	/// Oversea handshake another side
	/// </summary>
	public static readonly MELDADEXDataTransferObjectPackageType OverseaHandshake = (MELDADEXDataTransferObjectPackageType)21;

	public static readonly MELDADEXDataTransferObjectPackageType ConfigUpdated = (MELDADEXDataTransferObjectPackageType)22;

	/// <summary>
	/// Update the send status
	/// </summary>
	public static readonly MELDADEXDataTransferObjectPackageType UpdateStatus = (MELDADEXDataTransferObjectPackageType)23;
}
