/*
 * An error caused by what the user gave, such as a file that is too small for the size entered.
 * MainForm shows only its message, without a stack trace.
 */
using System;

namespace HeightMapTweak
{
	class InputErrorException : Exception
	{
		public InputErrorException(string message) : base(message)
		{
		}
	}
}
