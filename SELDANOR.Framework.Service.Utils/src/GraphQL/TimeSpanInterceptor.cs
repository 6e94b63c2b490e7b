/*
 * Schema type interceptor that runs before each object type's dependencies are registered. It
 * rewrites every field whose result type is TimeSpan or nullable TimeSpan to reference the named
 * schema type DotNetTimeSpan instead of its default mapping.
 */
using HotChocolate.Configuration;
using HotChocolate.Types;
using HotChocolate.Types.Descriptors;
using HotChocolate.Types.Descriptors.Definitions;
using System;

namespace SELDANOR.Framework.Service.Utils.GraphQL
{
    public class TimeSpanInterceptor : TypeInterceptor
    {
        public override void OnBeforeRegisterDependencies(ITypeDiscoveryContext context, DefinitionBase? definition)
        {
            if (definition is ObjectTypeDefinition objectTypeDefinition)
            {
                foreach (var field in objectTypeDefinition.Fields)
                {
                    if (field.ResultType == typeof(TimeSpan) || field.ResultType == typeof(TimeSpan?))
                    {
                        field.Type = TypeReference.Create("DotNetTimeSpan");
                    }
                }
            }
        }
    }
}
