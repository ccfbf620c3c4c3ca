/*
 * Extension methods that read a typed value from a string-keyed object dictionary. They return
 * false with a default out value (empty string, 0 or null) when the key is absent or the value has
 * the wrong shape.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DataServiceUtilities
{
	public static bool TryGetString( this Dictionary<string, object> dict, string key, out string data )
	{
		data = string.Empty;
		if ( dict.ContainsKey(key) )
		{
			data = dict[key].ToString();
			return true;
		}

		return false;
	}

	public static bool TryGetInt( this Dictionary<string, object> dict, string key, out int data )
	{
		data = 0;
		if ( dict.ContainsKey(key) )
		{
			// The value's text is parsed, so both 5 and "5" give 5, while "5.0" fails and leaves
			// data at 0.
			string value = dict[key].ToString();
			if ( int.TryParse(value, out data) )
			{
				return true;
			}
		}
		
		return false;
	}
	
	public static bool TryGetDictionary( this Dictionary<string, object> dict, string key, out Dictionary<string, object> data )
	{
		data = null;
		if ( dict.ContainsKey(key) )
		{
			object value = dict[key];
			data = value as Dictionary<string, object>;
			if ( data != null )
			{
				return true;
			}
		}

		return false;
	}
}
