/*
 * Message-less exception, thrown when Outlook's path or its per-version setup registry key cannot
 * be found.
 */
using System;

namespace DalveDex.Outlook
{
	public class OutlookNotInstalledException : Exception
	{
		public OutlookNotInstalledException () {}
	}
}
