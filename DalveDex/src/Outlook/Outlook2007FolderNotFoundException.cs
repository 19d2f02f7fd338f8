/*
 * Exception carrying only a caller-supplied message, passed unchanged to the base Exception.
 */
using System;

namespace DalveDex.Outlook
{
	public class Outlook2007FolderNotFoundException : Exception
	{
		public Outlook2007FolderNotFoundException (string message) : base (message) {}
	}
}
