/*
 * Provides the base for an ASP.NET Core web service with ConfigureServices and Configure in the
 * startup shape. ConfigureServices first registers dependencies into the shared LazyContainer. It
 * then adds authentication from the subclass's auth builder, six claim-based authorization
 * policies and the subclass's transport services. Configure sets up routing, authentication,
 * authorization and the subclass's endpoints in that order. Subclasses provide the endpoints, the
 * auth builder, the dependency registration and the transport services.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Unity;

namespace SELDANOR.Framework.Service.Utils.Service
{
    public abstract class WebServiceBase
    {
        protected readonly IRSLogger _logger;
        protected readonly string _serviceTypeName;
        /// <summary>
        /// Fixed at five minutes when the object is built, and readable by subclasses.
        /// </summary>
        protected readonly TimeSpan _timeout = TimeSpan.FromMinutes(5);
        protected WebServiceBase(IRSLogger logger, string serviceTypeName)
        {
            _logger = logger;
            _serviceTypeName = serviceTypeName;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // Registration runs first, so the auth builder created in AddAuthentication receives a
            // container that is already filled.
            this.ConfigureContainer(LazyContainer.Container, services);
            this.AddAuthentication(services);
            this.AddAuthorization(services);
            this.ConfigureTransportServices(services);
        }
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Added at the head of the pipeline, so it wraps exceptions thrown by every later
            // middleware.
            if (env.IsDevelopment())
                app.UseDeveloperExceptionPage();

            // Routing must come before authentication and authorization, and those before
            // UseEndpoints, so that authorization can see the matched endpoint and its policy.
            app.UseRouting();

            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                this.ConfigureEndpoints(endpoints);
            });
            app.Run(app.Build());
        }
        protected abstract void ConfigureTransportServices(IServiceCollection services);
        private void AddAuthentication(IServiceCollection services)
        {
            IUnityContainer container = LazyContainer.Container;
            // The subclass's IAuthBuilder decides which authentication is added to services.
            CreateAuthBuilder(container).Build(services);
        }
        private void AddAuthorization(IServiceCollection services)
        {
            // Each policy checks the same claim type "claim" twice: once for a role value and once
            // for an organization-type value. Chained RequireClaim calls must all pass, while the
            // values inside one call are alternatives. For example, a token with Admin and
            // Customer values passes customer_admin and customer_user, but fails
            // customer_super_admin and every platform policy.
            services.AddAuthorization(
                options =>
                {
                    // The customer policies also accept Root, so a user in the root organization
                    // with a matching role passes them, while the platform policies accept Root
                    // only.
                    options.AddPolicy("customer_super_admin",
                        builder =>
                        {
                            builder.RequireClaim("claim", RoleType.SuperAdmin.ToClaimValue())
                                .RequireClaim("claim", OrganizationType.Customer.ToClaimValue(), OrganizationType.Root.ToClaimValue());

                        });
                    // Roles are cumulative: admin policies also admit SuperAdmin, and user
                    // policies admit all three roles.
                    options.AddPolicy("customer_admin",
                        builder =>
                        {
                            builder.RequireClaim("claim", RoleType.Admin.ToClaimValue(), RoleType.SuperAdmin.ToClaimValue())
                                .RequireClaim("claim", OrganizationType.Customer.ToClaimValue(), OrganizationType.Root.ToClaimValue());

                        });
                    options.AddPolicy("customer_user",
                        builder =>
                        {
                            builder.RequireClaim("claim", RoleType.User.ToClaimValue(), RoleType.Admin.ToClaimValue(), RoleType.SuperAdmin.ToClaimValue())
                            .RequireClaim("claim", OrganizationType.Customer.ToClaimValue(), OrganizationType.Root.ToClaimValue());

                        });
                    options.AddPolicy("platform_super_admin",
                        builder =>
                        {
                            builder.RequireClaim("claim", RoleType.SuperAdmin.ToClaimValue())
                                .RequireClaim("claim", OrganizationType.Root.ToClaimValue());
                        });
                    options.AddPolicy("platform_admin",
                        builder =>
                        {
                            builder.RequireClaim("claim", RoleType.Admin.ToClaimValue(), RoleType.SuperAdmin.ToClaimValue())
                                .RequireClaim("claim", OrganizationType.Root.ToClaimValue());
                        });
                    options.AddPolicy("platform_user",
                        builder =>
                        {
                            builder.RequireClaim("claim", RoleType.User.ToClaimValue(), RoleType.Admin.ToClaimValue(), RoleType.SuperAdmin.ToClaimValue())
                                .RequireClaim("claim", OrganizationType.Root.ToClaimValue());
                        });
                }
            );
        }
        private void ConfigureContainer(Unity.IUnityContainer container, IServiceCollection services)
        {
            _logger.Log(RSLogLevel.Debug, $"Start configuring service. Service={_serviceTypeName}");

            ConfigureFrameworkRegistrations(services);

            // services is not passed here, so these registrations go through the Unity container
            // handed to CreateDependencyRegistration.
            CreateDependencyRegistration(container, _serviceTypeName).Register();

            _logger.Log(RSLogLevel.Debug, $"Finished configuring service. Service={_serviceTypeName}");
        }
        private void ConfigureFrameworkRegistrations(IServiceCollection services)
        {
            // Makes IHttpContextAccessor injectable, which MutationBase's constructor takes.
            services.AddHttpContextAccessor();
        }

        protected abstract void ConfigureEndpoints(IEndpointRouteBuilder endpoints);
        protected abstract IAuthBuilder CreateAuthBuilder(Unity.IUnityContainer container);
        public abstract IDependencyRegistration CreateDependencyRegistration(Unity.IUnityContainer container, string serviceTypeName);

    }
}
