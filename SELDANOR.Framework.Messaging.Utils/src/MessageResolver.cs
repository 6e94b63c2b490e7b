/*
 * Maps message types to business logic handlers found by reflection and hands back a delegate that
 * runs the matching handler. The constructor registers each non-null handler under the first
 * generic argument of its IBusinessLogic<> or IBusinessLogic<,> interface, if it has a fitting
 * public RunAsync method. A lookup first tries the exact registration, then a cache of earlier
 * assignable matches, and last a scan for the most specific registered type the message can be
 * assigned to. The returned delegate checks the message's runtime type and invokes RunAsync
 * reflectively. CloseAsync closes the handlers in order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Messaging.Interface;

namespace SELDANOR.Framework.Messaging.Utils
{
    public class MessageResolver : IMessageResolver
    {
        /// <summary>
        /// Pairs a registered message type with its run delegate so the assignable scan can compare
        /// types in registration order.
        /// </summary>
        private sealed class ResolverEntry
        {
            public Type MessageType { get; set; }
            public Func<object, CancellationToken, object[], Task> RunFunc { get; set; }
        }

        private readonly IRSLogger _logger;
        private readonly IBusinessLogic[] _businessLogics;
        /// <summary>
        /// Keyed by the exact argument type of each registered handler and filled only during
        /// construction.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Func<object, CancellationToken, object[], Task>> _exactResolvers;
        /// <summary>
        /// Caches assignable-scan results per requested type; only found delegates are stored, so a
        /// type with no match is scanned again on every lookup.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Func<object, CancellationToken, object[], Task>> _resolvedResolvers;
        /// <summary>
        /// Holds only registrations accepted into the exact map, so a duplicate argument type never
        /// appears twice here.
        /// </summary>
        private readonly List<ResolverEntry> _resolverEntries;

        /// <summary>
        /// A null handler array becomes empty and null entries are skipped; handlers that cannot be
        /// registered are logged as warnings instead of failing construction.
        /// </summary>
        public MessageResolver(IRSLogger logger, params IBusinessLogic[] businessLogics)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _businessLogics = businessLogics ?? Array.Empty<IBusinessLogic>();
            _exactResolvers = new ConcurrentDictionary<Type, Func<object, CancellationToken, object[], Task>>();
            _resolvedResolvers = new ConcurrentDictionary<Type, Func<object, CancellationToken, object[], Task>>();
            _resolverEntries = new List<ResolverEntry>();

            foreach (var businessLogic in _businessLogics)
            {
                if (businessLogic == null)
                {
                    continue;
                }

                AddBusinessLogicRunFunc(businessLogic);
            }
        }

        /// <summary>
        /// Returns null when no registration matches the type either exactly or by assignment, so
        /// callers must handle that.
        /// </summary>
        public Func<object, CancellationToken, object[], Task> GetBusinessLogicFunc(Type messageType)
        {
            if (messageType == null)
            {
                throw new ArgumentNullException(nameof(messageType));
            }

            if (_exactResolvers.TryGetValue(messageType, out var runFunc))
            {
                return runFunc;
            }

            if (_resolvedResolvers.TryGetValue(messageType, out var cachedRunFunc))
            {
                return cachedRunFunc;
            }

            // Example: with one handler registered for base type B and a request for D deriving
            // from B, both maps miss, the scan returns B's delegate, and it is cached under D.
            var resolvedRunFunc = ResolveAssignableBusinessLogicFunc(messageType);

            if (resolvedRunFunc != null)
            {
                // TryAdd keeps whichever value a concurrent lookup stored first; both come from
                // the same scan over the same fixed entries, so they are the same delegate.
                _resolvedResolvers.TryAdd(messageType, resolvedRunFunc);
            }

            return resolvedRunFunc;
        }

        private Func<object, CancellationToken, object[], Task> ResolveAssignableBusinessLogicFunc(Type messageType)
        {
            ResolverEntry selectedResolver = null;

            // Choose the most specific assignable business logic registration.
            foreach (var entry in _resolverEntries)
            {
                // Skips registrations the message cannot be assigned to, such as an unrelated
                // class or an interface it does not implement.
                if (!entry.MessageType.IsAssignableFrom(messageType))
                {
                    continue;
                }

                // The first match is kept until a later one is strictly more specific, so among
                // equally specific matches the earliest registration wins.
                if (selectedResolver == null)
                {
                    selectedResolver = entry;
                    continue;
                }

                if (IsMoreSpecific(entry.MessageType, selectedResolver.MessageType))
                {
                    selectedResolver = entry;
                }
            }

            return selectedResolver?.RunFunc;
        }

        /// <summary>
        /// Registers one handler; when no argument type is found, no fitting RunAsync exists, or
        /// the type is already taken, it logs a warning and returns without registering.
        /// </summary>
        private void AddBusinessLogicRunFunc(IBusinessLogic businessLogic)
        {
            var businessLogicType = businessLogic.GetType();
            var businessLogicArgType = GetBusinessLogicArgType(businessLogicType);

            if (businessLogicArgType == null)
            {
                _logger.Log(
                    RSLogLevel.Warning,
                    "Could not resolve business logic argument type for '" + businessLogicType.FullName + "'.");

                return;
            }

            var runMethod = GetRunAsyncMethod(businessLogicType, businessLogicArgType);

            if (runMethod == null)
            {
                _logger.Log(
                    RSLogLevel.Warning,
                    $"Could not find RunAsync method for '{businessLogicType.FullName}' with argument type '{businessLogicArgType.FullName}'.");

                return;
            }

            // The delegate captures the handler, its method and the expected type, so the method
            // lookup happens once per handler rather than per message.
            Func<object, CancellationToken, object[], Task> runFunc =
                (dataObject, cancellationToken, args) =>
                    RunBusinessLogic(dataObject, cancellationToken, args, runMethod, businessLogic, businessLogicArgType);

            // The first handler for a given argument type wins, in constructor argument order.
            if (!_exactResolvers.TryAdd(businessLogicArgType, runFunc))
            {
                _logger.Log(
                    RSLogLevel.Warning,
                    "Duplicate business logic resolver for message type '" + businessLogicArgType.FullName + "'. Keeping the first registered resolver.");

                return;
            }

            _resolverEntries.Add(new ResolverEntry
            {
                MessageType = businessLogicArgType,
                RunFunc = runFunc
            });
        }

        /// <summary>
        /// Guards against null or mismatched messages before invoking, since the delegate accepts
        /// any object.
        /// </summary>
        private async Task RunBusinessLogic(
            object dataObject,
            CancellationToken cancellationToken,
            object[] args,
            MethodInfo runMethod,
            object businessLogic,
            Type expectedMessageType)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException(nameof(dataObject));
            }

            var actualMessageType = dataObject.GetType();

            // Example: a handler for B called with a D deriving from B passes; called with an
            // unrelated C it throws here instead of inside the reflective call.
            if (!expectedMessageType.IsAssignableFrom(actualMessageType))
            {
                throw new InvalidOperationException(
                    $"Invalid message type. Business logic '{businessLogic.GetType().FullName}' expects '{expectedMessageType.FullName}', but received '{actualMessageType.FullName}'.");
            }

            // A null args array is passed on as an empty one, so RunAsync never receives null for
            // its third parameter.
            var invokeParameters = new object[]
            {
                dataObject,
                cancellationToken,
                args ?? Array.Empty<object>()
            };

            try
            {
                var result = runMethod.Invoke(businessLogic, invokeParameters);

                // Registration selects only Task-returning methods, so this check fails only when
                // the invoked method returns null.
                if (result is Task task)
                {
                    await task.ConfigureAwait(false);
                    return;
                }

                throw new InvalidOperationException(
                    "RunAsync on '" + businessLogic.GetType().FullName + "' did not return a Task.");
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                // Only synchronous throws from Invoke arrive wrapped; the inner exception is
                // rethrown so callers see the handler's own exception type, while faults of the
                // returned task surface unchanged at the await.
                throw exception.InnerException;
            }
        }

        /// <summary>
        /// Prefers IBusinessLogic&lt;,&gt; over IBusinessLogic&lt;&gt; when a type implements both,
        /// and takes the first generic argument as the message type; returns null when neither is
        /// implemented.
        /// </summary>
        private static Type GetBusinessLogicArgType(Type businessLogicType)
        {
            var businessLogicInterface = businessLogicType
                .GetInterfaces()
                .Where(x => x.IsGenericType)
                .Where(x =>
                    x.GetGenericTypeDefinition() == typeof(IBusinessLogic<>)
                    || x.GetGenericTypeDefinition() == typeof(IBusinessLogic<,>))
                .OrderByDescending(x => x.GetGenericArguments().Length)
                .FirstOrDefault();

            if (businessLogicInterface == null)
            {
                return null;
            }

            return businessLogicInterface.GetGenericArguments().FirstOrDefault();
        }

        /// <summary>
        /// Accepts public instance RunAsync methods taking the message, a CancellationToken and
        /// object[], returning Task or a subtype; among several, the most specific first parameter
        /// by score wins, e.g. RunAsync(Order, ...) scoring 2 beats RunAsync(object, ...) scoring
        /// 0.
        /// </summary>
        private static MethodInfo GetRunAsyncMethod(Type businessLogicType, Type messageType)
        {
            return businessLogicType
                .GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(x => x.Name == "RunAsync")
                .Where(x =>
                {
                    var parameters = x.GetParameters();

                    if (parameters.Length != 3)
                    {
                        return false;
                    }

                    if (!parameters[0].ParameterType.IsAssignableFrom(messageType))
                    {
                        return false;
                    }

                    if (parameters[1].ParameterType != typeof(CancellationToken))
                    {
                        return false;
                    }

                    if (parameters[2].ParameterType != typeof(object[]))
                    {
                        return false;
                    }

                    if (!typeof(Task).IsAssignableFrom(x.ReturnType))
                    {
                        return false;
                    }

                    return true;
                })
                .OrderByDescending(x => GetTypeSpecificityScore(x.GetParameters()[0].ParameterType))
                .FirstOrDefault();
        }

        /// <summary>
        /// Subtypes beat their supertypes; for unrelated types, such as two interfaces, the higher
        /// score wins and a tie keeps the current one.
        /// </summary>
        private static bool IsMoreSpecific(Type candidate, Type current)
        {
            if (candidate == current)
            {
                return false;
            }

            if (current.IsAssignableFrom(candidate))
            {
                return true;
            }

            if (candidate.IsAssignableFrom(current))
            {
                return false;
            }

            return GetTypeSpecificityScore(candidate) > GetTypeSpecificityScore(current);
        }

        /// <summary>
        /// Counts the type and each base class up to object, plus one for an interface, with object
        /// itself scoring zero. Example: class D deriving from B deriving from object scores 3, a
        /// class directly on object scores 2, and any interface scores 2 because interfaces have no
        /// base type.
        /// </summary>
        private static int GetTypeSpecificityScore(Type type)
        {
            if (type == null)
            {
                return 0;
            }

            if (type == typeof(object))
            {
                return 0;
            }

            var score = 0;

            var current = type;

            while (current != null)
            {
                score++;
                current = current.BaseType;
            }

            if (type.IsInterface)
            {
                score++;
            }

            return score;
        }


        /// <summary>
        /// Closes handlers one after another in constructor order, including ones that failed
        /// registration; an exception from one stops the rest from closing.
        /// </summary>
        public async Task CloseAsync()
        {
            foreach (var businessLogic in _businessLogics)
            {
                if (businessLogic != null)
                {
                    await businessLogic.CloseAsync().ConfigureAwait(false);
                }
            }
        }
    }
}
