/*
 * Holds failed business-object jobs in their own data file beside the main vault. It has one
 * failed-holder table, whose records are aged out by FailedDate after the configured number of
 * days.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Communication.Flash.Tables;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;

namespace MELDADEX.Communication.Flash.Components
{
	public class MELDADEXFlashFailedVault : MELDADEXVault<MELDADEXFlashVaultInitArgument>
	{
		#region Properties

		public MELDADEXFlashRuntimeConfig RuntimeConfig => InitArgument.RuntimeConfig;
		internal BusinessObjectFailedHolderTable CentralFailedDataPackageTable
		{
			get
			{
				// Cached after the first lookup.
				if (centralFailedDataPackageTable is null)
					centralFailedDataPackageTable = (BusinessObjectFailedHolderTable)GetTable<BusinessObjectFailedHolder>();

				return centralFailedDataPackageTable;
			}
		}
		/// <summary>
		/// The match ignores case, so "sync.db" becomes "sync.Failed.DB".
		/// </summary>
		protected override string DataFile => base.DataFile.Replace(".DB", ".Failed.DB", StringComparison.InvariantCultureIgnoreCase);

		private BusinessObjectFailedHolderTable centralFailedDataPackageTable;


		#endregion

		#region Methods

		protected override void OnInitializeTables()
		{
			// The table is registered first because the limit call below reads it through
			// GetTable.
			OnInitializeTable<BusinessObjectFailedHolder, BusinessObjectFailedHolderTable>();
			CentralFailedDataPackageTable.SetLimitDate(TimeSpan.FromDays(RuntimeConfig.FailJobLimitDays), nameof(BusinessObjectFailedHolder.FailedDate));
		}
		#endregion
	}
}
