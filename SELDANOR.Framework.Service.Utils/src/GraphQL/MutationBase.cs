/*
 * Writes and deletes organization-scoped DTOs for the caller held in ActorContext, reusing the
 * query machinery of QueryBase. The array Set stamps every entity with the caller's organization,
 * caches each one in the data-store repository, flushes once, and then reads the batch back
 * through QueryEntitiesAsync. The single-entity and converting overloads both pass through that
 * array Set. Delete narrows the supplied filter to the caller's organization before deleting, and
 * returns the rows it removed.
 */
using HotChocolate;
using Microsoft.AspNetCore.Http;
using System.Linq.Expressions;
using Microsoft.IdentityModel.Tokens;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.DataBase.Interface;
using SELDANOR.Framework.Service.Utils.Utils;
using SELDANOR.Framework.Common.Utils;
using System.Linq;
using System.Threading.Tasks;

namespace SELDANOR.Framework.Service.Utils.GraphQL
{
    public abstract class MutationBase : QueryBase
    {
        public MutationBase([Service] IHttpContextAccessor httpContextAccessor, IRSLogger logger, IRepositoryFactory adminRepositoryFactory, IRepositoryFactory dataStoreRepositoryFactory, int maxResultsLimit)
            : base(httpContextAccessor, logger, adminRepositoryFactory, dataStoreRepositoryFactory, maxResultsLimit)
        {
        }
        protected async Task<T[]> Set<T>(T[] entities) where T : OrganizationBaseDto, new()
        {
            if (this.ActorContext is null)
                throw new Exception("can't mutate entities without a valid token");
            // A null array fails inside Any() with an ArgumentNullException, not with this
            // message.
            if (!entities.Any())
                throw new Exception("Entities not supplied");
            // This is the same limit passed to the base for query results, so the read-back page
            // below stays within it; with a limit of 100, a batch of 101 is rejected.
            if (entities.Length > this._maxResultsLimit)
                throw new Exception($"Entities count is above allowed max limit size. Max limit={this._maxResultsLimit}");

            // Overwrites whatever organization the client sent, so the batch is saved under the
            // caller's organization.
            foreach (var entity in entities)
                entity.OrganizationId = this.ActorContext.OrganizationId;


            var repository = this._dataStoreRepositoryFactory.Get<T>();
            // Cache is called once per entity and FlushAsync once afterwards, so the whole batch
            // goes to the store in a single flush.
            foreach (var entity in entities) 
                repository.Cache(entity);

            await repository.FlushAsync();

            // The saved rows are reloaded with a filter built from the entities and a Paginate of
            // (0, entities.Length), for example (0, 3) for three entities.
            var filter = Filter.Build(entities);
            var paginate = new Paginate(0, entities.Length);
            // The result is what the query reads back, not the input objects.
            entities = await this.QueryEntitiesAsync<T>(filter, null, paginate);

            return entities;
        }

        protected async Task<T> Set<T>(T entity) where T : OrganizationBaseDto, new()
        {
            // If the read-back returns nothing, indexing [0] throws.
            return (await this.Set<T>(new[] { entity }))[0];
        }
        protected async Task<R[]> Set<T, R>(T[] entities)
            where T : OrganizationBaseDto, new()
            where R : OrganizationBaseDto, new()
        {
            entities = await this.Set<T>(entities);
            return TypeUtils.DownCast<T, R>(entities);
        }
        protected async Task<T[]> Delete<T>(Filter filter) where T : OrganizationBaseDto, new()
        {
            if (this.ActorContext is null)
                throw new Exception("can't query entities without a valid token");

            //Prepare the query predicate        
            var filterOrganizationId = Filter.Build<T>(x => x.OrganizationId == this.ActorContext.OrganizationId);
            // The And join means the caller's filter can only narrow the result inside the
            // caller's organization.
            filter = CommonUtils.Join(filter, filterOrganizationId, BooleanOperator.And);

            return await this._dataStoreRepositoryFactory.Get<T>().DeleteAndGetAsync(filter).ToArrayAsync();
        }
    }
}
