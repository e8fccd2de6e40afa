// Stand-in for DNN's Null helper: the "null" value of each type and its mapping to DBNull.
using System;
using System.Reflection;

namespace DotNetNuke.Common.Utilities
{
    public class Null
    {
        public static int NullInteger
        {
            get { return -1; }
        }

        public static DateTime NullDate
        {
            get { return DateTime.MinValue; }
        }

        public static string NullString
        {
            get { return ""; }
        }

        public static bool NullBoolean
        {
            get { return false; }
        }

        public static decimal NullDecimal
        {
            get { return decimal.MinValue; }
        }

        public static double NullDouble
        {
            get { return double.MinValue; }
        }

        public static Guid NullGuid
        {
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Any type not listed gets null here, whereas DNN's Null also has "null" values for
        /// further types such as short and byte.
        /// </summary>
        public static object SetNull(PropertyInfo objPropertyInfo)
        {
            Type type = objPropertyInfo.PropertyType;
            if (type == typeof(int)) return NullInteger;
            if (type == typeof(DateTime)) return NullDate;
            if (type == typeof(string)) return NullString;
            if (type == typeof(bool)) return NullBoolean;
            if (type == typeof(decimal)) return NullDecimal;
            if (type == typeof(double)) return NullDouble;
            if (type == typeof(Guid)) return NullGuid;
            return null;
        }

        public static object GetNull(object objField, object objDBNull)
        {
            return IsNull(objField) ? objDBNull : objField;
        }

        public static bool IsNull(object objField)
        {
            if (objField == null || objField == DBNull.Value) return true;
            if (objField is int) return (int)objField == NullInteger;
            if (objField is DateTime) return (DateTime)objField == NullDate;
            if (objField is string) return (string)objField == NullString;
            if (objField is decimal) return (decimal)objField == NullDecimal;
            if (objField is double) return (double)objField == NullDouble;
            if (objField is Guid) return (Guid)objField == NullGuid;
            return false;
        }

        public static string SetNullString(object objValue)
        {
            return objValue == DBNull.Value || objValue == null ? NullString : Convert.ToString(objValue);
        }

        public static bool SetNullBoolean(object objValue)
        {
            return objValue == DBNull.Value || objValue == null ? NullBoolean : Convert.ToBoolean(objValue);
        }

        public static int SetNullInteger(object objValue)
        {
            return objValue == DBNull.Value || objValue == null ? NullInteger : Convert.ToInt32(objValue);
        }

        public static DateTime SetNullDateTime(object objValue)
        {
            return objValue == DBNull.Value || objValue == null ? NullDate : Convert.ToDateTime(objValue);
        }

        /// <summary>The value, or the field's "null" when the value is DBNull.</summary>
        public static object SetNull(object objValue, object objField)
        {
            if (objValue != DBNull.Value && objValue != null)
            {
                return objValue;
            }
            if (objField is int) return NullInteger;
            if (objField is DateTime) return NullDate;
            if (objField is string) return NullString;
            if (objField is bool) return NullBoolean;
            return null;
        }
    }
}
