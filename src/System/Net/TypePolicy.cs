/*
 * Bit flags that combine with OR; All sets the three defined bits, giving 7.
 */
using System;

namespace System.Net
{
	[Flags]
	internal enum TypePolicy
	{
		None				= 0,
		IncorrectCommonName	= 0x00000001,
		Untrusted			= 0x00000002,
		DateNoValid			= 0x00000004,
		All					= IncorrectCommonName | Untrusted | DateNoValid
	}
}
