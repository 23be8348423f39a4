using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Reflection helpers used by the serializers.
/// </summary>
public static class TypeExtensions
{
    /// <summary>
    /// Public instance fields in declaration order.
    /// </summary>
    public static FieldInfo[] GetFieldsExt(this Type type)
    {
        return type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
    }

    public static bool IsEnumExt(this Type type)
    {
        return type.IsEnum;
    }

    public static bool IsGenericTypeExt(this Type type)
    {
        return type.IsGenericType;
    }

    public static bool IsClassExt(this Type type)
    {
        return type.IsClass;
    }

    public static Type GetFirstGenericArgument(this Type type)
    {
        return type.GetGenericArguments()[0];
    }

    /// <summary>
    /// Public const fields.
    /// </summary>
    public static FieldInfo[] GetLiteralFieldsExt(this Type type)
    {
        return type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral).ToArray();
    }
}
