/*
 * Converts CLR types to System.Data.DbType values through their TypeCode, and throws
 * NotSupportedException for types with no mapping.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace Galmevex.Log4View.Db
{
	static class DbExtensionMethods
	{
		/// <summary>
		/// Maps a CLR type to a DbType. Char and TypeCode.Empty map to String; Guid and
		/// DateTimeOffset are matched by name because their TypeCode is Object.
		/// </summary>
		public static DbType ToDbType(this Type type)
		{
			var code = Type.GetTypeCode(type);
			switch (code)
			{
				// Type.GetTypeCode returns Empty for a null type, so null maps to String.
				case TypeCode.Empty:
					return DbType.String;
				case TypeCode.Object:
					// Any other Object-coded type maps to DbType.Object. Only Guid and
					// DateTimeOffset break out to the name match below; for example typeof(Guid)
					// breaks and then matches "Guid", giving DbType.Guid.
					if (type != typeof(Guid) && type != typeof(DateTimeOffset))
						return DbType.Object;
					break;
				case TypeCode.Boolean:
					return DbType.Boolean;
				case TypeCode.Char:
					return DbType.String;
				case TypeCode.SByte:
					return DbType.SByte;
				case TypeCode.Byte:
					return DbType.Byte;
				case TypeCode.Int16:
					return DbType.Int16;
				case TypeCode.UInt16:
					return DbType.UInt16;
				case TypeCode.Int32:
					return DbType.Int32;
				case TypeCode.UInt32:
					return DbType.UInt32;
				case TypeCode.Int64:
					return DbType.Int64;
				case TypeCode.UInt64:
					return DbType.UInt64;
				case TypeCode.Single:
					return DbType.Single;
				case TypeCode.Double:
					return DbType.Double;
				case TypeCode.Decimal:
					return DbType.Decimal;
				case TypeCode.DateTime:
					return DbType.DateTime;
				case TypeCode.String:
					return DbType.String;
			}
			switch (type.Name)
			{
				case "Guid":
					return DbType.Guid;
				case "DateTimeOffset":
					return DbType.DateTimeOffset;
			}
			// This is reached for TypeCode.DBNull, which no case handles, so DBNull throws instead
			// of mapping.
			throw new NotSupportedException("Conversion of type " + type.Name + "to a DbType is not supported.");
		}
	}
}
