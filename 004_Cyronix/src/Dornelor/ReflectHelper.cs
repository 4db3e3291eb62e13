/*
 * Reflection helpers: create a type from an assembly file, list an entity's public instance
 * properties, pick out the [DbKey] and read-only ones, and copy matching properties between types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dornelor
{
    /// <summary>
    /// 反射帮助类
    /// </summary>
    public static class ReflectHelper
    {
        /// <summary>
        /// 从程序集文件创建类型实例（className 为含命名空间的全名）
        /// </summary>
        public static object GetObjectFromDll(string dllPath, string className)
        {
            // CreateInstance needs a public parameterless constructor and returns null when the
            // assembly has no type with that full name.
            return Assembly.LoadFrom(dllPath).CreateInstance(className);
        }

        /// <summary>
        /// 实体的公共实例属性
        /// </summary>
        public static PropertyInfo[] GetPropertyInfoArray<T>()
        {
            return typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// 标记了 [DbKey] 的主键属性
        /// </summary>
        public static List<PropertyInfo> getDbKeyFields<T>()
        {
            return GetPropertyInfoArray<T>().Where(p => p.IsDefined(typeof(DbKeyAttribute), true)).ToList();
        }

        /// <summary>
        /// 第一个主键属性，无则 null
        /// </summary>
        public static PropertyInfo getFirstDbKeyField<T>()
        {
            return getDbKeyFields<T>().FirstOrDefault();
        }

        /// <summary>
        /// 只读属性（无 set），不写入数据库
        /// </summary>
        public static List<PropertyInfo> getDbOnlyReadFields<T>()
        {
            // Any getter-only property, including a computed one, counts as read-only here.
            return GetPropertyInfoArray<T>().Where(p => !p.CanWrite).ToList();
        }

        /// <summary>
        /// 创建 TOut 并复制 src 中同名、类型兼容的属性值
        /// </summary>
        public static TOut Convert<TIn, TOut>(TIn src)
        {
            // TOut needs a public parameterless constructor for Activator.CreateInstance.
            TOut dest = Activator.CreateInstance<TOut>();
            foreach (PropertyInfo p in GetPropertyInfoArray<TIn>())
            {
                PropertyInfo d = typeof(TOut).GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                // A value is copied only when the destination type can hold the source type: int
                // to int? or to object copies, but int to long does not.
                if (p.CanRead && d != null && d.CanWrite && d.PropertyType.IsAssignableFrom(p.PropertyType))
                {
                    d.SetValue(dest, p.GetValue(src, null), null);
                }
            }
            return dest;
        }
    }
}
