/*
 * Filters the property list YamlDotNet sees for a type. It asks the wrapped type inspector for the
 * properties, then always removes TargetSite, and also removes InnerException when built for
 * reading, so these members are neither written to nor expected in log YAML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.TypeInspectors;

namespace MELDADEX.Framework.Logger
{
    public class ExceptionInspector : TypeInspectorSkeleton
    {
        private readonly ITypeInspector innerTypeDescriptor;
        private readonly bool isDeserialize;

        public ExceptionInspector(ITypeInspector innerTypeDescriptor) : this(innerTypeDescriptor, false)
        {
        }

        public ExceptionInspector(ITypeInspector innerTypeDescriptor, bool isDeserialize)
        {
            this.innerTypeDescriptor = innerTypeDescriptor;
            this.isDeserialize = isDeserialize;
        }

        public override IEnumerable<IPropertyDescriptor> GetProperties(Type type, object container)
        {
            var returnProperties = this.innerTypeDescriptor.GetProperties(type, container);
            // Matching is by property name only, so any type with a member named TargetSite loses
            // it, not just exceptions.
            returnProperties = returnProperties.Where(p => p.Name != "TargetSite");

            if (this.isDeserialize)
            {
                returnProperties = returnProperties.Where(p => p.Name != "InnerException");
            }

            return returnProperties;
        }

        public override string GetEnumName(Type enumType, string name) => this.innerTypeDescriptor.GetEnumName(enumType, name);

        public override string GetEnumValue(object enumValue) => this.innerTypeDescriptor.GetEnumValue(enumValue);

        public override bool HasParseMethod(Type type) => this.innerTypeDescriptor.HasParseMethod(type);

        public override object Parse(string value, Type type) => this.innerTypeDescriptor.Parse(value, type);
    }
}
