/*
 * Maps types to and from data contract names by scanning the given assemblies for [DataContract]
 * types, so a DataContractSerializer can write and read generic types under short names. When
 * writing, TryResolveType emits the contract name with the generic arguments' simple names
 * appended between dashes. When reading, ResolveName splits that suffix off, finds each argument
 * by its simple name and closes the matched generic definition over them. Types not in the scanned
 * list are passed to the serializer's own resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace LorneLix.Data.Warehouse
{
    /// <summary>
    /// Resolves the name of a DataContract by reflecting the assemblies for the corresponding type..
    /// </summary>
    public class ReflectiveDataContractResolver : DataContractResolver
    {
        private IEnumerable<Assembly> _knownAssemblies;
        private List<DataContractAttributeInfo> _attributeInfoList;

        public ReflectiveDataContractResolver(Assembly knownAssembly)
            : this(new Assembly[] { knownAssembly })
        {
        }
        
        /// <summary>
        /// Every type of each assembly is scanned once, here; types without the attribute are
        /// dropped, so lookups only see contract types.
        /// </summary>
        public ReflectiveDataContractResolver(IEnumerable<Assembly> knownAssemblies)
        {
            _knownAssemblies = knownAssemblies;

            _attributeInfoList = new List<DataContractAttributeInfo>();

            foreach (var knownAssembly in knownAssemblies)
            {
                _attributeInfoList.AddRange(knownAssembly.GetTypes()
                    .Select(a => new DataContractAttributeInfo(a))
                    .Where(a => a.HasAttribute)
                    );
            }
        }

        public override Type ResolveName(string encodedTypeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            var genericTypeInfo = GetTypeArguments(encodedTypeName);

            // A match needs both the contract name, without its argument suffix, and the
            // namespace.
            var match = _attributeInfoList.FirstOrDefault(
                i => i.Name == genericTypeInfo.TypeName &&
                     i.Namespace == typeNamespace);

            if (match.IsNotNull())
            {
                if (genericTypeInfo.GenericTypeArguments.Any())
                {
                    // E.g. "Wrapper-Foo-" matched to Wrapper`1, with Foo found, gives
                    // Wrapper<Foo>.
                    return match.Type.MakeGenericType(genericTypeInfo.GenericTypeArguments);
                }

                return match.Type;
            }

            // Unmatched names go on to the serializer's resolver with the dash suffix already
            // removed.
            return knownTypeResolver.ResolveName(genericTypeInfo.TypeName, typeNamespace, declaredType, knownTypeResolver);
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            // This matches on the type itself, using the generic type definition for generic types.
            var match = _attributeInfoList.FirstOrDefault(
                i => i.Type == (type.IsGenericType ? type.GetGenericTypeDefinition() : type));

            if (match.IsNotNull())
            {
                var dictionary = new XmlDictionary();
                // E.g. a Wrapper<Int32> whose contract is named "Wrapper" is written as
                // "Wrapper-Int32-"; a non-generic type gets nothing appended.
                typeName = dictionary.Add(match.Name + GenericArgumentsToString(type));
                typeNamespace = dictionary.Add(match.Namespace);
                return true;
            }

            // Types with no entry in the list are named by the serializer's own resolver.
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }

        private string GenericArgumentsToString(Type type)
        {
            var types = type.GetGenericArguments();

            // Arguments that are themselves generic are refused with NotSupportedException.
            if (types.Any(i => i.IsGenericType))
            {
                throw new NotSupportedException("Only one generic argument is supported by the ReflectiveDataContractResolver");
            }

            // Arguments are written by simple Name only, so one that reading would not find back as
            // the same type is refused here rather than read back as a missing or wrong type.
            if (types.Any(i => FindTypeInKnownAssemblies(i.Name) != i))
            {
                throw new NotSupportedException("A generic argument must be found by its name in the known assemblies or mscorlib by the ReflectiveDataContractResolver");
            }

            if (types.Any())
            {
                var encodedName = types.Select(i => i.Name);
                // Two arguments Foo and Bar give "-Foo.Bar-", which GetTypeArguments splits back
                // on the dot.
                return string.Format("-{0}-", string.Join(".", encodedName));
            }
            
            return string.Empty;
        }

        private GenericTypeInfo GetTypeArguments(string typeName)
        {
            if (typeName.Contains("-"))
            {
                // E.g. "Pair-Foo.Bar-" trims to "Pair-Foo.Bar" and splits into "Pair" and
                // "Foo.Bar". A name such as "Foo-" trims to a single part and throws.
                var split = typeName.TrimEnd('-').Split('-');

                if (split.Length < 2)
                {
                    throw new Exception(string.Format("Unexpected typeName '{0}'", typeName));
                }

                var encodedArguments = split[1].Split('.');

                var types = new List<Type>();
                foreach (var item in encodedArguments)
                {
                    var type = FindTypeInKnownAssemblies(item);
                    // Argument names that match no known type are dropped, so the array can be
                    // shorter than the encoded list.
                    if (type.IsNotNull())
                    {
                        types.Add(type);
                    }
                }

                return new GenericTypeInfo(split[0], types.ToArray());
            }
            return new GenericTypeInfo(typeName, new Type[] { });
        }

        private Type FindTypeInKnownAssemblies(string typeName)
        {
            // The known assemblies are searched in their given order, and the core library holding
            // int comes last. The first type with that simple name wins, and each call scans all
            // types again.
            return _knownAssemblies.Concat(new Assembly[] { typeof(int).Assembly })
                .SelectMany(i => i.GetTypes())
                .FirstOrDefault(i => i.Name == typeName);

        }

        private class DataContractAttributeInfo
        {
            public DataContractAttributeInfo(Type type)
            {
                var attribute = Attribute.GetCustomAttribute(type, typeof (DataContractAttribute)) as DataContractAttribute;
                var genericName = GetCleanTypeName(type); //Strip out any generic type name information.

                Type = type;
                HasAttribute = attribute.IsNotNull();
                // The contract's own Name and Namespace are used, falling back to the
                // backtick-free type name and the CLR namespace.
                Name = attribute.IsNull() ? genericName : attribute.Name ?? genericName;
                Namespace = attribute.IsNull() ? type.Namespace : attribute.Namespace ?? type.Namespace;
            }

            public static string GetCleanTypeName(Type type)
            {
                // E.g. "Dictionary`2" becomes "Dictionary"; a name with no backtick, or one
                // starting with it, is returned unchanged.
                var endPosition = type.Name.IndexOf('`');

                if (endPosition > 0)
                {
                    return type.Name.Substring(0, endPosition);
                }

                return type.Name;
            }

            public Type Type { get; private set; }
            public string Name { get; private set; }
            public string Namespace { get; private set; }
            public bool HasAttribute { get; private set; }

            public override string ToString()
            {
                return string.Format("Name: {0}, Namespace: {1}, HasAttribute: {2}", Name, Namespace, HasAttribute);
            }
        }

        private class GenericTypeInfo
        {
            public GenericTypeInfo(string typeName, Type[] genericTypeArguments)
            {
                this.TypeName = typeName;
                this.GenericTypeArguments = genericTypeArguments;
            }

            public string TypeName { get; private set; }
            public Type[] GenericTypeArguments { get; private set; }
        }
    }
}
