/*
 * Converts the text of an XML attribute or element into a value of a requested type. Strings pass
 * through unchanged and enums are parsed ignoring case. Other types use a Parse(string) method if
 * they have one, then a constructor that takes a string, and finally Nullable<T> is built by
 * converting the text to T recursively. In the Parse and Nullable branches, empty text gives a
 * default value or null instead of being parsed.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Net.Tortevik.BackupCore.XSerialization
{
    public static class ValueDeserializer
    {
        public static object DeserializeValue(string value, Type type)
        {
            object result;
            var stringType = typeof(string);
            if (type == stringType)
            {
                result = value;
            }
            else if (type.IsEnum)
            {
                // Parsing ignores case, so lower-case text matches a member spelled in mixed case;
                // empty text throws.
                result = Enum.Parse(type, value, true);
            }
            else
            {
                // Any public Parse method that takes a single string qualifies; int, bool,
                // DateTime and similar framework types take this branch.
                var parse = type.GetMethod("Parse", new[] {stringType});
                if (parse != null)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            result = null;
                        }
                        else
                        {
                            // For a value type this is its zero value, such as 0 for int or false
                            // for bool; a reference type needs a public parameterless constructor.
                            result = Activator.CreateInstance(type); // uses default constructor
                        }
                    }
                    else
                    {
                        // Invoke ignores the target for a static method; a format error comes back
                        // wrapped in a TargetInvocationException.
                        result = parse.Invoke(type, new object[] {value});
                    }
                }
                else
                {
                    var constructor = type.GetConstructor(new[] {stringType});
                    if (constructor != null)
                    {
                        result = constructor.Invoke(new object[] {value});
                    }
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        // Nullable<T> exposes one public constructor, taking a T, and it is found
                        // by comparing parameter types.
                        var ctors = type.GetConstructors();
                        var genericType = type.GetGenericArguments()[0];
                        var ctor = ctors.FirstOrDefault(x =>
                                                            {
                                                                var parameters = x.GetParameters();
                                                                return parameters.Length == 1 &&
                                                                       parameters[0].ParameterType == genericType;
                                                            });
                        if (ctor != null)
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                // Converts the text to the underlying type first. For int? and
                                // "42", this recurses into the Parse branch for int and then wraps
                                // the 42.
                                var val = DeserializeValue(value, genericType);
                                result = ctor.Invoke(new[] {val});
                            }
                            else
                            {
                                // CreateInstance on a Nullable<T> type returns null, so empty text
                                // gives a value with no HasValue.
                                result = Activator.CreateInstance(type);
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException(string.Format(
                                "Cannot deserialize nullable type {0}. Constructor with generic type not found", type));
                        }
                    }
                    else
                    {
                        // Reached by a type that has no Parse(string), no string constructor, and
                        // is not Nullable<T>.
                        throw new InvalidOperationException(string.Format(
                            "Cannot deserialize type {0}. Parse method or constructor with string is not defined", type));
                    }
                }
            }

            return result;
        }
    }
}
