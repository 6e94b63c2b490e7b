/*
 * Abstract bases for registration units that take a name, logger, Unity container and
 * configuration at construction and expose a single Register call. One variant returns a TReturn
 * value and the other returns nothing. Subclasses use the protected fields inside Register to add
 * their types to the shared container.
 */
using Microsoft.Extensions.Configuration;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Service.Interface;
using Unity;

namespace SELDANOR.Framework.Service.Utils.DI
{
    public abstract class DependencyRegistrationBase<TReturn> : IDependencyRegistration<TReturn>
    {
        #region Protected Fields

        protected readonly string _registrationName;
        protected readonly IUnityContainer _container;
        protected readonly IConfiguration _config;
        protected readonly IRSLogger _logger;

        #endregion

        #region Constructors

        public DependencyRegistrationBase(string registrationName, IRSLogger logger, IUnityContainer container, IConfiguration config)
        {
            _registrationName = registrationName;
            _container = container;
            _config = config;
            _logger = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Subclasses decide what the returned value is; the base neither calls Register nor stores
        /// its result.
        /// </summary>
        public abstract TReturn Register();

        #endregion

    }

    public abstract class DependencyRegistrationBase : IDependencyRegistration
    {
        #region Protected Fields

        protected readonly string _registrationName;
        protected readonly IUnityContainer _container;
        protected readonly IConfiguration _config;
        protected readonly IRSLogger _logger;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field null, so a subclass built this way cannot use the container, logger
        /// or configuration unless it sets them itself.
        /// </summary>
        public DependencyRegistrationBase()
        {

        }
        public DependencyRegistrationBase(string registrationName, IRSLogger logger, IUnityContainer container, IConfiguration config)
        {
            _registrationName = registrationName;
            _logger = logger;
            _container = container;
            _config = config;
        }

        #endregion

        #region Public Methods

        public abstract void Register();

        #endregion

    }
}
