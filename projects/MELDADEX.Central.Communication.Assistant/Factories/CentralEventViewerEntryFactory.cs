/*
 * Keeps one shared, lazily created flash component whose initialization stores the argument's
 * vault list in Vaults.
 */
using System.Collections.Generic;

using MELDADEX.Central.Communication.Arguments;
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Central.Communication.Assistant.Factories
{
	public class CentralEventViewerEntryFactory : MELDADEXFlashComponent<CentralEventViewerEntryFactoryArgument>
	{
		#region properties
		/// <summary>
		/// Set only in OnInitialize, so it stays null until the component has been initialized.
		/// </summary>
		public List<IRMHFlashVault> Vaults { get; private set; }
		#endregion


		#region singleton
		private static CentralEventViewerEntryFactory instance;
		public static CentralEventViewerEntryFactory Instance
		{
			get
			{
				// The first read creates the instance, and later reads return that same object.
				if (instance == null)
				{
					instance = new CentralEventViewerEntryFactory();
				}

				return instance;
			}
		}

		#endregion


		#region constructor
		public CentralEventViewerEntryFactory() { }
		#endregion


		#region overrides
		protected override void OnInitialize(CentralEventViewerEntryFactoryArgument argument)
		{
			// The base initialization runs before the vault list is stored.
			base.OnInitialize(argument);

			this.Vaults = argument.Vaults;
		}
		#endregion
	}
}
