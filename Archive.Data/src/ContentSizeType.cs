/*
 * Bit flags naming the content forms whose size GetContentSize reports; combinable.
 */
using System;
using System.Runtime.CompilerServices;
using Configuration;
using Tools.Utilities.Util;

namespace Archive.Data
{
	[Flags]
	public enum ContentSizeType
	{
		Source = 1,
		Original = 2,
		TxStore = 4,
		Zip = 8
	}

}
