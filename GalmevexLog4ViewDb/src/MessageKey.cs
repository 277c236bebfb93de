using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using Galmevex.Log4View.Utils;

namespace Galmevex.Log4View.Db
{
	/// <summary>
	/// Tracks the last key value read, so later reads only fetch newer rows. Only int, uint, long,
	/// ulong, decimal and DateTime keys are accepted.
	/// </summary>
	public class MessageKey : IComparable
	{
		private readonly string _name;

		private readonly Type _type;

		private IComparable _value;

		public MessageKey(string name, Type type)
		{
			if (!IsValidKeyType(type))
			{
				throw new ArgumentOutOfRangeException("type", type, "Type must be int, uint, long, ulong, decimal or DateTime.");
			}
			_name = name;
			_type = type;
		}

		/// <summary>
		/// Resets the value to the type's smallest value so the first read takes every row. Must
		/// run before Value, ParameterValue or GetHashCode is used, since _value starts out null.
		/// </summary>
		public void Init()
		{
			// System.globalization.calendar.MinSupportedDateTime = null because .net 4.0
			// use this limits for sqlParameters (min date 1/1/1753)
			var minDate = new DateTime(1753, 1, 1);
			if (_type == typeof(DateTime))
			{
				_value = minDate;
			}
			else
			{
				// Reads the static MinValue field by reflection; this works for every accepted key
				// type except DateTime, which is handled above.
				_value = (IComparable)_type.InvokeMember("MinValue", BindingFlags.GetField | BindingFlags.DeclaredOnly |
					BindingFlags.Static | BindingFlags.Public, null, null, new object[0], CultureInfo.CurrentCulture);
			}
		}

		public IComparable Value
		{
			get { return _value; }
			set
			{
				Guard.ArgumentNotNull(value, "MessageKey value may not be null");
				_value = value;
			}
		}

		public string ParameterValue
		{
			get
			{
				// A fixed, sortable format such as 2024-01-02T03:04:05.006, independent of the
				// current culture.
				if (_type == typeof(DateTime))
				{
					//Month and date formats are switched for SQLite.
					//As the date string will be sorted instead of the date value, it will sort wrong.
					//
					//This format is not the one that fields use (local specific)
					//but databases will be able to sort and filter dates correctly.
					return ((DateTime)_value).ToString(@"yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
				}
				return _value.ToString();
			}
		}

		public bool IsUnique
		{
			// DateTime keys can repeat, so rows sharing a timestamp cannot be told apart by the
			// key alone.
			get { return _type != typeof(DateTime); }
		}

		public static bool IsValidKeyType(Type type)
		{
			return type == typeof(int)
				   || type == typeof(uint)
				   || type == typeof(long)
				   || type == typeof(ulong)
				   || type == typeof(decimal)
				   || type == typeof(DateTime);
		}

		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Compares the stored value with obj itself, not with another MessageKey's value.
		/// </summary>
		public override bool Equals(object obj)
		{
			return AreKeysEqual(_value, obj);
		}

		public static bool AreKeysEqual(object key1, object key2)
		{
			if (key1 == null && key2 == null)
			{
				return true;
			}
			if (key1 == null || key2 == null)
			{
				return false;
			}
			return key1.Equals(key2);
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public int CompareTo(object obj)
		{
			// Null or a value of another type always sorts as smaller than this key (returns 1).
			return (obj != null && (obj.GetType() == _type)) ? _value.CompareTo(obj) : 1;
		}

		public Type Type
		{
			get { return _type; }
		}

		public DbType DbType
		{
			get { return _type.ToDbType(); }
		}
	}
}
