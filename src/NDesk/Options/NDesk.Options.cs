/*
 * Value modes for options and a generic callback delegate taking a key and a value.
 */
using System.Security.Permissions;

namespace NDesk.Options
{
	public enum OptionValueType {
		None,
		Optional,
		Required,
	}

    public delegate void OptionAction<TKey, TValue>(TKey key, TValue value);
}
