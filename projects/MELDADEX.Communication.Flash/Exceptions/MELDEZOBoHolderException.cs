/*
 * An exception that carries the BusinessObjectHolder being handled when the error arose, so a
 * catching handler can tell which holder failed.
 */
using System;
using MELDADEX.Communication.Flash.Models.VaultEntries;

namespace MELDADEX.Communication.Flash.Exceptions
{
	public class MELDEZOBoHolderException : Exception
	{
		public BusinessObjectHolder Holder { get; }

		/// <summary>
		/// Chains to the full constructor with no inner exception.
		/// </summary>
		public MELDEZOBoHolderException(BusinessObjectHolder holder, string message) : this(holder, message, null) { }

		public MELDEZOBoHolderException(BusinessObjectHolder holder, string message, Exception? innerException) : base(message, innerException)
		{
			Holder = holder;
		}
	}
}
