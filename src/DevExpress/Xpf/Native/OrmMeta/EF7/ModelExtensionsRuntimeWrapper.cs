/*
 * Finds the EF Core entity type for a CLR type without a compile-time reference to EF Core. It
 * loads the ModelExtensions class by name, picks its static FindEntityType overload, invokes it
 * with the model's underlying object and wraps the result.
 */
using System;
using System.Linq;

namespace DevExpress.Xpf.Native.OrmMeta.EF7
{
    internal static class ModelExtensionsRuntimeWrapper
    {
        public static IEntityTypeRuntimeWrapper FindEntityType(this IModelRuntimeWrapper model, Type type)
        {
            var ModelExtensions = RuntimeTypesHelper.LoadAssembly("Microsoft.EntityFrameworkCore").GetType("Microsoft.EntityFrameworkCore.ModelExtensions");

            return RuntimeTypesHelper.UnwrapInvocationException(() => {

                // Overloads match on short parameter type names "IModel" and "Type"; First throws
                // when none matches.
                var findEntityType =
                    (from m in RuntimeTypesHelper.GetMethods(ModelExtensions, "FindEntityType", false).Select(m => new { m, parameters = new[] { "IModel", "Type" } })
                     where m.m.GetParameters().Select(x => x.ParameterType.Name).SequenceEqual(m.parameters)
                     select m.m)
                    .First();

                return IEntityTypeRuntimeWrapper.Wrap(findEntityType.Invoke(null, new object[] { model.Object, type }));
            });
        }
    }
}
