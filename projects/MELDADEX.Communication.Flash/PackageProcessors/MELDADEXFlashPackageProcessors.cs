/*
 * Keeps one processor per package type and dispatches received and queued packages to it. When a
 * type has no entry of its own, the All entry handles it. Initialize stores the shared init
 * argument and initializes processors already registered. Processors registered afterwards are
 * initialized when they are registered, so registration may come before or after Initialize.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashPackageProcessors: Dictionary<MELDADEXDataTransferObjectPackageType, IRMHFlashPackageProcessor>
{
	private MELDADEXFlashPackageProcessorInitArgument initArgument;

	public void Initialize(MELDADEXFlashPackageProcessorInitArgument initArgument)
	{
		this.initArgument = initArgument;
		// Skips processors that are already initialized, so calling this again does not initialize
		// them twice.
		foreach (var processor in Values.Where(processor => !processor.IsInitialized))
			processor.Initialize(this.initArgument);
	}
	
	public void RegisterProcessor(IRMHFlashPackageProcessor processor)
	{
		RegisterProcessor(processor.PackageType, processor);
	}

	public void RegisterProcessor(MELDADEXDataTransferObjectPackageType packageType, IRMHFlashPackageProcessor processor)
	{
		// Replaces any processor already registered for this type.
		this[packageType] = processor;
		
		if (!processor.IsInitialized && initArgument != null)
			processor.Initialize(initArgument);
	}

	/// <summary>
	/// Looks up the exact type first, then All, then returns null. For example, a type with no
	/// entry goes to the processor registered under All, if there is one.
	/// </summary>
	public IRMHFlashPackageProcessor GetProcessor(MELDADEXDataTransferObjectPackageType packageType)
	{
		if (ContainsKey(packageType)) 
			return this[packageType];

		if (ContainsKey(MELDADEXDataTransferObjectPackageType.All)) 
			return this[MELDADEXDataTransferObjectPackageType.All];

		return null;
	}

	public Task<IRMHServiceResult> Received(IRMHDataTransferObject package)
	{
		// When no processor matches, the result is a null task rather than a completed one.
		return GetProcessor(package.PackageType)?.Received(package);
	}
	
	public void ProcessPackage(IRMHDataTransferObject package)
	{
		GetProcessor(package.PackageType)?.ProcessPackage(package);
	}
}
