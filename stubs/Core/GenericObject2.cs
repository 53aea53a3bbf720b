// Stand-in for the host IDE's API: declared from the plug-in's calls.
// GenericObject2 works: its stored values are the members marked [DefaultSerialization], read by reflection.
namespace _3S.CoDeSys.Core.Objects
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    public interface IArchiveVersionInfo
    {
    }

    public interface IArchiveReporter
    {
    }

    /// <summary>An object whose state is a set of named values.</summary>
    public interface IArchivable
    {
        object GetSerializableValue(string stValueName);

        object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter);

        void SetSerializableValue(string stValueName, object value);
    }

    public interface IGenericObject : IArchivable, ICloneable, IComparable
    {
    }

    /// <summary>
    /// Base of stored objects. The stored values are the instance fields and properties of the
    /// concrete type that carry [DefaultSerialization(name)]; Clone copies them as their
    /// [DefaultDuplication] says.
    /// </summary>
    public abstract class GenericObject2 : IGenericObject
    {
        private static readonly Dictionary<Type, List<StoredMember>> s_members = new Dictionary<Type, List<StoredMember>>();

        /// <summary>Names of the stored values, in declaration order (base classes first).</summary>
        public string[] SerializableValueNames
        {
            get { return GetMembers(GetType()).ConvertAll(m => m.Name).ToArray(); }
        }

        public virtual object GetSerializableValue(string stValueName)
        {
            return FindMember(stValueName).GetValue(this);
        }

        public virtual object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
        {
            return GetSerializableValue(stValueName);
        }

        public virtual void SetSerializableValue(string stValueName, object value)
        {
            StoredMember member = FindMember(stValueName);
            member.SetValue(this, ConvertValue(value, member.Type));
        }

        public virtual object Clone()
        {
            return CloneWith(new Dictionary<object, object>(new ReferenceComparer()));
        }

        /// <summary>0 when both objects are of the same type and hold equal stored values.</summary>
        public virtual int CompareTo(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return 0;
            }
            if (obj == null)
            {
                return 1;
            }
            if (obj.GetType() != GetType())
            {
                int nTypeCompare = string.CompareOrdinal(GetType().FullName, obj.GetType().FullName);
                return nTypeCompare != 0 ? nTypeCompare : 1;
            }
            foreach (StoredMember member in GetMembers(GetType()))
            {
                int nCompare = CompareValues(member.GetValue(this), member.GetValue(obj));
                if (nCompare != 0)
                {
                    return nCompare;
                }
            }
            return 0;
        }

        private object CloneWith(Dictionary<object, object> cloned)
        {
            GenericObject2 copy = (GenericObject2)Activator.CreateInstance(GetType(), true);
            cloned[this] = copy;
            foreach (StoredMember member in GetMembers(GetType()))
            {
                member.SetValue(copy, Duplicate(member.GetValue(this), member.Method, cloned));
            }
            return copy;
        }

        private static object Duplicate(object value, DuplicationMethod method, Dictionary<object, object> cloned)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            object existing;
            if (cloned.TryGetValue(value, out existing))
            {
                return existing;
            }
            GenericObject2 genericObject = value as GenericObject2;
            if (genericObject != null)
            {
                return genericObject.CloneWith(cloned);
            }
            if (method == DuplicationMethod.Deep)
            {
                Array array = value as Array;
                if (array != null)
                {
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    cloned[value] = arrayCopy;
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(Duplicate(array.GetValue(i), method, cloned), i);
                    }
                    return arrayCopy;
                }
                IList list = value as IList;
                if (list != null && value.GetType().GetConstructor(Type.EmptyTypes) != null)
                {
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    cloned[value] = listCopy;
                    foreach (object item in list)
                    {
                        listCopy.Add(Duplicate(item, method, cloned));
                    }
                    return listCopy;
                }
            }
            ICloneable cloneable = value as ICloneable;
            if (cloneable != null)
            {
                object copy = cloneable.Clone();
                cloned[value] = copy;
                return copy;
            }
            return value;
        }

        private static int CompareValues(object first, object second)
        {
            if (first == null || second == null)
            {
                return first == null ? (second == null ? 0 : -1) : 1;
            }
            GenericObject2 genericObject = first as GenericObject2;
            if (genericObject != null)
            {
                return genericObject.CompareTo(second);
            }
            IList firstList = first as IList;
            IList secondList = second as IList;
            if (firstList != null && secondList != null)
            {
                if (firstList.Count != secondList.Count)
                {
                    return firstList.Count.CompareTo(secondList.Count);
                }
                for (int i = 0; i < firstList.Count; i++)
                {
                    int nCompare = CompareValues(firstList[i], secondList[i]);
                    if (nCompare != 0)
                    {
                        return nCompare;
                    }
                }
                return 0;
            }
            if (first.Equals(second))
            {
                return 0;
            }
            IComparable comparable = first as IComparable;
            if (comparable != null && first.GetType() == second.GetType())
            {
                int nCompare = comparable.CompareTo(second);
                if (nCompare != 0)
                {
                    return nCompare;
                }
            }
            int nTextCompare = string.CompareOrdinal(first.ToString(), second.ToString());
            return nTextCompare != 0 ? nTextCompare : 1;
        }

        private static object ConvertValue(object value, Type targetType)
        {
            if (value == null || targetType.IsInstanceOfType(value))
            {
                return value;
            }
            if (targetType.IsEnum)
            {
                return Enum.ToObject(targetType, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(targetType))
            {
                return Convert.ChangeType(value, targetType);
            }
            return value;
        }

        private StoredMember FindMember(string stValueName)
        {
            foreach (StoredMember member in GetMembers(GetType()))
            {
                if (member.Name == stValueName)
                {
                    return member;
                }
            }
            throw new ArgumentException("Unknown serializable value '" + stValueName + "' in " + GetType().FullName, "stValueName");
        }

        private static List<StoredMember> GetMembers(Type type)
        {
            lock (s_members)
            {
                List<StoredMember> members;
                if (!s_members.TryGetValue(type, out members))
                {
                    members = new List<StoredMember>();
                    var hierarchy = new List<Type>();
                    for (Type t = type; t != null && t != typeof(GenericObject2); t = t.BaseType)
                    {
                        hierarchy.Insert(0, t);
                    }
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    foreach (Type t in hierarchy)
                    {
                        foreach (FieldInfo field in t.GetFields(flags))
                        {
                            AddMember(members, field, field.FieldType);
                        }
                        foreach (PropertyInfo property in t.GetProperties(flags))
                        {
                            if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                            {
                                AddMember(members, property, property.PropertyType);
                            }
                        }
                    }
                    s_members[type] = members;
                }
                return members;
            }
        }

        private static void AddMember(List<StoredMember> members, MemberInfo memberInfo, Type memberType)
        {
            var serialization = (DefaultSerializationAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(DefaultSerializationAttribute));
            if (serialization == null)
            {
                return;
            }
            var duplication = (DefaultDuplicationAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(DefaultDuplicationAttribute));
            members.Add(new StoredMember
            {
                Name = serialization.Name,
                Member = memberInfo,
                Type = memberType,
                Method = duplication != null ? duplication.Method : DuplicationMethod.Clone
            });
        }

        private sealed class StoredMember
        {
            public string Name;
            public MemberInfo Member;
            public Type Type;
            public DuplicationMethod Method;

            public object GetValue(object obj)
            {
                FieldInfo field = Member as FieldInfo;
                return field != null ? field.GetValue(obj) : ((PropertyInfo)Member).GetValue(obj, null);
            }

            public void SetValue(object obj, object value)
            {
                FieldInfo field = Member as FieldInfo;
                if (field != null)
                {
                    field.SetValue(obj, value);
                }
                else
                {
                    ((PropertyInfo)Member).SetValue(obj, value, null);
                }
            }
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
