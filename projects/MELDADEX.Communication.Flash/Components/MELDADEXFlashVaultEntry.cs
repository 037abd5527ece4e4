/*
 * Base for flash vault entries; it gives each entry a Guid SyncGuid that LiteDB uses as the
 * document id.
 */
using System;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Structural;
using LiteDB;

namespace MELDADEX.Communication.Flash.Components
{
	public abstract class MELDADEXFlashVaultEntry : MELDADEXVaultEntry, IRMHFlashVaultEntry
	{
		[BsonId]
		public Guid SyncGuid { get; set; }

		protected MELDADEXFlashVaultEntry()
		{
		}
	}
}
