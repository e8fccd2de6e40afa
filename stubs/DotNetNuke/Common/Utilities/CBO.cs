// Stand-in for DNN's CBO (custom business objects): fills objects from a data reader, column to property by name.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace DotNetNuke.Common.Utilities
{
    public class CBO
    {
        public static object FillObject(IDataReader dr, Type objType)
        {
            try
            {
                return dr.Read() ? CreateObject(dr, objType) : null;
            }
            finally
            {
                dr.Close();
            }
        }

        public static ArrayList FillCollection(IDataReader dr, Type objType)
        {
            ArrayList objFillCollection = new ArrayList();
            try
            {
                while (dr.Read())
                {
                    objFillCollection.Add(CreateObject(dr, objType));
                }
            }
            finally
            {
                dr.Close();
            }
            return objFillCollection;
        }

        public static T FillObject<T>(IDataReader dr, bool closeReader)
        {
            try
            {
                return dr.Read() ? (T)CreateObject(dr, typeof(T)) : default(T);
            }
            finally
            {
                if (closeReader)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// An object that implements IHydratable is filled by column name like any other here,
        /// whereas DNN's CBO hands it the reader through its Fill method.
        /// </summary>
        private static object CreateObject(IDataReader dr, Type objType)
        {
            object objObject = Activator.CreateInstance(objType);
            for (int i = 0; i < dr.FieldCount; i++)
            {
                // The property of the column's exact name first: a class may have two names differing only in case.
                PropertyInfo objProperty = objType.GetProperty(dr.GetName(i), BindingFlags.Public | BindingFlags.Instance) ??
                    objType.GetProperty(dr.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (objProperty == null || !objProperty.CanWrite)
                {
                    continue;
                }
                object value = dr.GetValue(i);
                objProperty.SetValue(objObject, value == DBNull.Value ? Null.SetNull(objProperty) : ChangeType(value, objProperty.PropertyType), null);
            }
            return objObject;
        }

        private static object ChangeType(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            if (target.IsEnum) return value is string ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, value);
            if (target == typeof(Guid)) return new Guid(value.ToString());
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public static void CloseDataReader(IDataReader dr, bool closeReader)
        {
            if (dr != null && closeReader)
            {
                dr.Close();
            }
        }

        public static T FillObject<T>(IDataReader dr)
        {
            return FillObject<T>(dr, true);
        }
    }
}
