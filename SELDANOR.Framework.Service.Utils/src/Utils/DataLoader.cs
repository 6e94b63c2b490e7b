/*
 * Fills a navigation field on a batch of parent DTOs with child records fetched in one repository
 * query. Children are matched to parents by comparing the string form of a parent key field with
 * the string form of a child reference field. The array overload of LoadChildAsync does all the
 * work: the single-parent overload wraps its parent in a one-element array, and both LoadChild
 * overloads call LoadChildAsync with the child type as its own down-cast target. Field names come
 * from lambda expressions through GetFieldName, and values are read and written by name through
 * FastMember TypeAccessors.
 */
using FastMember;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Utils;
using SELDANOR.Framework.DataBase.Interface;
using System.Linq.Expressions;

namespace SELDANOR.Framework.Service.Utils.Utils
{
    public static class DataLoader
    {
        public static async Task<TChild[]> LoadChild<TParent, TChild>(
            this TParent[] parents,
            IRepositoryFactory repositoryFactory,
            Expression<Func<TParent, object>> loadFieldExpression,
            Expression<Func<TParent, object>> parentKeyFieldExpression,
            Expression<Func<TChild, object>> childParentKeyRefererExpression,
            Expression<Func<TChild, bool>> childrenFilterBy = null)
          where TParent : IdentityDto
          where TChild : IdentityDto, new()
        {
            return await parents.LoadChildAsync<TParent, TChild, TChild>(repositoryFactory, loadFieldExpression, parentKeyFieldExpression, childParentKeyRefererExpression, childrenFilterBy);
        }

        public static async Task<TDownCastChild[]> LoadChildAsync<TParent, TChild, TDownCastChild>(
            this TParent[] parents,
            IRepositoryFactory repositoryFactory,
            Expression<Func<TParent, object>> loadFieldExpression,
            Expression<Func<TParent, object>> parentKeyFieldExpression,
            Expression<Func<TChild, object>> childParentKeyRefererExpression,
            Expression<Func<TChild, bool>> childrenFilterByExpression = null)
          where TParent : IdentityDto
          where TChild : IdentityDto, new()
          where TDownCastChild : IdentityDto, new()
        {
            // With no parents there are no keys to filter on, so no query is made.
            if (!parents.Any())
            {
                return Enumerable.Empty<TDownCastChild>().ToArray();
            }

            string loadField = DataLoader.GetFieldName<TParent>(loadFieldExpression);
            string parentKeyField = DataLoader.GetFieldName<TParent>(parentKeyFieldExpression);
            string childParentKeyReferer = DataLoader.GetFieldName<TChild>(childParentKeyRefererExpression);
            TypeAccessor parentTypeAccessor = TypeAccessor.Create(typeof(TParent));
            TypeAccessor childTypeAccessor = TypeAccessor.Create(typeof(TChild));
            // Keys are compared as strings. For example, a numeric parent key 42 matches a child
            // whose reference field holds 42. A parent whose key field is null makes ToString
            // throw here.
            string[] parentKeys = parents.Select(x => parentTypeAccessor[x, parentKeyField].ToString()).ToArray();
            // The base filter pairs the child reference field name with the collected parent keys;
            // any extra child filter is joined onto it with AND.
            var filterBy = new Filter(childParentKeyReferer, parentKeys);
            Filter childFilterBy;
            if (childrenFilterByExpression != null)
            {
                childFilterBy = Filter.Build<TChild>(childrenFilterByExpression);
                filterBy = filterBy.Join(childFilterBy, BooleanOperator.And);
            }

            // One query covers every parent in the batch instead of one query per parent.
            var children = await repositoryFactory.Get<TChild>().FindAsync(filterBy, null, null).ToArrayAsync(CancellationToken.None);
            var downCastChildren = children.DownCast<TChild, TDownCastChild>();
            // When nothing matched, no parent's load field is written, so even array-typed fields
            // keep their previous value rather than being set to an empty array.
            if (downCastChildren.Any())
            {
                // First throws if the parent type has no member with the name taken from the load
                // expression.
                var loadFieldMember = parentTypeAccessor.GetMembers().Where(x => x.Name == loadField).First();
                // A load field that can hold an array of the children gets all matching children per
                // parent; any other type gets exactly one child.
                if (loadFieldMember.Type.IsAssignableFrom(typeof(TDownCastChild[])))
                {
                    // A lookup allows many children per key and yields an empty sequence for a
                    // missing key. For example, children referencing parents 1, 1 and 2 give
                    // parent 1 two children, parent 2 one child and parent 3 an empty array.
                    var loadChildrenDictionary = downCastChildren.ToLookup(x => childTypeAccessor[x, childParentKeyReferer].ToString(), x => x);
                    foreach (var parent in parents)
                    {
                        var parentKey = parentTypeAccessor[parent, parentKeyField].ToString();
                        var loadChildren = loadChildrenDictionary[parentKey].ToArray();
                        parentTypeAccessor[parent, loadField] = loadChildren;
                    }
                }
                else
                {
                    // ToDictionary throws if two children share the same reference value, so this
                    // branch requires at most one matching child per parent key.
                    var loadChildrenDictionary = downCastChildren.ToDictionary(x => childTypeAccessor[x, childParentKeyReferer].ToString(), x => x);
                    foreach (var parent in parents)
                    {
                        var key = parentTypeAccessor[parent, parentKeyField].ToString();
                        // A parent with no matching child keeps its load field as it is.
                        if (loadChildrenDictionary.TryGetValue(key, out var value))
                            parentTypeAccessor[parent, loadField] = value;
                    }
                }
            }

            // The result is the flat set of fetched children across all parents, not grouped by
            // parent.
            return downCastChildren.ToArray();
        }

        public static async Task<TChild[]> LoadChild<TParent, TChild>(
            this TParent parent,
            IRepositoryFactory repositoryFactory,
            Expression<Func<TParent, object>> loadFieldExpression,
            Expression<Func<TParent, object>> parentKeyFieldExpression,
            Expression<Func<TChild, object>> childParentKeyRefererExpression,
            Expression<Func<TChild, bool>> childrenFilterBy = null)
          where TParent : IdentityDto
          where TChild : IdentityDto, new()
        {
            return await parent.LoadChildAsync<TParent, TChild, TChild>(repositoryFactory, loadFieldExpression, parentKeyFieldExpression, childParentKeyRefererExpression, childrenFilterBy);
        }

        public static async Task<TDownCastChild[]> LoadChildAsync<TParent, TChild, TDownCastChild>(
            this TParent parent,
            IRepositoryFactory repositoryFactory,
            Expression<Func<TParent, object>> loadFieldExpression,
            Expression<Func<TParent, object>> parentKeyFieldExpression,
            Expression<Func<TChild, object>> childParentKeyRefererExpression,
            Expression<Func<TChild, bool>> childrenFilterBy = null)
          where TParent : IdentityDto
          where TChild : IdentityDto, new()
          where TDownCastChild : IdentityDto, new()
        {
            // A null parent returns an empty result without querying.
            if (parent == null)
            {
                return Enumerable.Empty<TDownCastChild>().ToArray();
            }

            return await new TParent[1] { parent }.LoadChildAsync<TParent, TChild, TDownCastChild>(repositoryFactory, loadFieldExpression, parentKeyFieldExpression, childParentKeyRefererExpression, childrenFilterBy);
        }

        /// <summary>
        /// Member access such as x =&gt; x.Name; a body wrapped in a conversion, such as a
        /// value-type member boxed to object, is read through it.
        /// </summary>
        private static string GetFieldName<T>(Expression<Func<T, object>> function)
        {
            // A body that is neither a member access nor a conversion wrapping one fails the cast
            // and throws. For example, x => x.Id on an int Id arrives as a conversion around x.Id
            // and yields "Id".
            return ((MemberExpression)(function.Body is UnaryExpression conversion ? conversion.Operand : function.Body)).Member.Name;
        }
    }
}
