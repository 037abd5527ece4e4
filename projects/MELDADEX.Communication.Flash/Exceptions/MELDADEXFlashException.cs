/*
 * A flash-specific exception with only a parameterless constructor, so it carries no message of
 * its own.
 */
using System;

namespace MELDADEX.Communication.Flash.Exceptions
{
	public class MELDADEXFlashException : Exception
	{
		public MELDADEXFlashException() : base() 
		{

		}
	}
}
