/*
 * Tracks the live evaluation of one criteria node: when it was entered, when its expression began
 * holding, and a streak of matches for each signal. EvaluateComply first turns raw signal matches
 * into validities, updating the streaks, then applies the node's expression and its
 * MinTimeToComply hold, while EvaluateTimeout compares the node's Timeout with EnteredAt. Node is
 * not stored in BSON, so after loading, RestoreNode must be given the tree root before any
 * evaluation.
 */
using MongoDB.Bson.Serialization.Attributes;
using SELDANOR.Framework.RuleEngine.Interface;
using SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs;
using SELDANOR.WhaleRider.Types.Utils;
using System;
using System.Collections.Generic;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class CriteriaNodeState
    {
        public string NodeId { get; set; }
        public DateTime EnteredAt { get; set; }
        public DateTime? FirstComplyTime { get; set; }
        public Dictionary<string, SignalTrackingState> SignalTracking { get; set; } = new();
        
        [BsonIgnore]
        public CriteriaNode Node { get; private set; }

        /// <summary>
        /// node must not be null; reading node.Id here creates its Guid if it had none, and that
        /// value becomes NodeId.
        /// </summary>
        public CriteriaNodeState(CriteriaNode node, DateTime enteredAt)
        {
            Node = node;
            NodeId = node.Id;
            EnteredAt = enteredAt;
        }

        /// <summary>
        /// Compliance comes from the expression when there is one, otherwise from isEmptyComply;
        /// any failure clears FirstComplyTime, so the hold below needs an unbroken run of compliant
        /// calls.
        /// </summary>
        public bool EvaluateComply(
            IComplianceChecker complianceChecker,
            IDictionary<string, (bool, SignalConfig)> signals,
            bool isEmptyComply,
            DateTime now,
            bool isRootNode)
        {
            // Runs before the expression check, so streak tracking advances on every call, even
            // when the node has no expression.
            IDictionary<string, bool> signalsValidities = EnrichSignalsValidity(signals, now, isRootNode);

            bool hasExpression = !string.IsNullOrEmpty(Node.ComplyExpression);

            (string normalizedExpression, object[] expressionParameters) = TypeUtilities
                .NormalizeExpression(Node.ComplyExpression);

            if (!(hasExpression
                ? complianceChecker.IsComply(signalsValidities, (normalizedExpression, expressionParameters))
                : isEmptyComply))
            {
                FirstComplyTime = null;
                return false;
            }

            FirstComplyTime ??= now;

            // Example: with a hold of 5 minutes and compliant calls at 10:00 and 10:03, the result
            // is false at 10:03 and true at 10:05; a failure at 10:04 restarts the hold from the
            // next compliant call.
            if (Node.MinTimeToComply is TimeSpan min)
            {
                return (now - FirstComplyTime.Value) is TimeSpan timePassed
                    && Node.MinTimeToComply is TimeSpan minTimeToComply
                    ? timePassed >= minTimeToComply
                    : false;
            }
            return true;
        }

        /// <summary>
        /// Entered at 10:00 with a 15 minute Timeout, this returns true from 10:15 on; a node
        /// without a Timeout never times out.
        /// </summary>
        public bool EvaluateTimeout(DateTime now)
        {
            if (Node.Timeout is TimeSpan timeout)
            {
                if ((now - EnteredAt) >= timeout)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// A Node that is already set is kept. Otherwise it is looked up by NodeId, and an id
        /// missing from the tree throws InvalidOperationException.
        /// </summary>
        public void RestoreNode(CriteriaNode root)
        {
            if (Node != null) return;

            Node = root.FindNode(NodeId)
                ?? throw new InvalidOperationException($"Node '{NodeId}' not found in criteria tree");
        }

        /// <summary>
        /// Tracking is updated before validity is judged, so the current call counts toward the
        /// streak. Below the root, a signal counts as entered only if its tracked FirstSeenTime is
        /// not before EnteredAt.
        /// </summary>
        public IDictionary<string, bool> EnrichSignalsValidity(IDictionary<string, (bool, SignalConfig)> signals, DateTime now, bool isRootNode)
        {
            var signalsValidities = new Dictionary<string, bool>();
            foreach (var (signal, (isMatch, signalConfig)) in signals)
            {
                UpdateSignalTracking(signal, signalConfig, isMatch, now, removeUnmatched: true);

                bool entered = isRootNode
                        || (SignalTracking.TryGetValue(signal, out SignalTrackingState tracking)
                            && tracking.FirstSeenTime >= EnteredAt);

                var streakBars = ValidateStreakBarsFromSignal(signalConfig);

                var isValid = isMatch && entered && streakBars;

                signalsValidities[signal] = isValid;
            }

            return signalsValidities;
        }

        /// <summary>
        /// An unmatched signal loses its tracking, so its next match starts again at Count 1 with a
        /// new FirstSeenTime. Count rises once per new bucket: without StreakBarInterval the bucket
        /// is the time itself, so matches at 10:00, 10:00 and 10:01 give counts 1, 1, 2.
        /// </summary>
        void UpdateSignalTracking(
            string signal,
            SignalConfig signalConfig,
            bool isMatch,
            DateTime time,
            bool removeUnmatched)
        {
            if (!isMatch)
            {
                if (removeUnmatched)
                {
                    SignalTracking.Remove(signal);
                }
                return;
            }

            var bucketTime = signalConfig.StreakBarInterval.HasValue
                ? TypeUtilities.RoundDown(time, signalConfig.StreakBarInterval.Value)
                : time;

            if (!SignalTracking.TryGetValue(signal, out var state))
            {
                SignalTracking[signal] = new SignalTrackingState
                {
                    FirstSeenTime = time,
                    LastBucketTime = bucketTime,
                    Count = 1
                };
                return;
            }

            if (state.LastBucketTime == bucketTime)
                return;

            state.LastBucketTime = bucketTime;
            state.Count++;
        }

        /// <summary>
        /// With no bounds, the signal passes even without tracking, and a Min above Max throws on
        /// every call. Otherwise tracking is looked up by signalConfig.Name rather than the
        /// dictionary key, and Count must lie within the inclusive bounds: Min 2 and Max 4 reject 1
        /// and 5 but accept 3.
        /// </summary>
        private bool ValidateStreakBarsFromSignal(SignalConfig signalConfig)
        {
            if (signalConfig.MinStreakBars == null && signalConfig.MaxStreakBars == null)
                return true;

            if (signalConfig.MinStreakBars != null &&
                signalConfig.MaxStreakBars != null &&
                signalConfig.MinStreakBars > signalConfig.MaxStreakBars)
            {
                throw new ArgumentException(
                    $"Invalid streak range: " +
                    $"MinStreakBars ({signalConfig.MinStreakBars}) " +
                    $"cannot be greater than " +
                    $"MaxStreakBars ({signalConfig.MaxStreakBars}).");
            }

            if (!SignalTracking.TryGetValue(signalConfig.Name, out var state))
                return false;

            var count = state.Count;

            if (signalConfig.MaxStreakBars is int max &&
                count > max)
                return false;

            if (signalConfig.MinStreakBars is int min &&
                count < min)
                return false;

            return true;
        }

        /// <summary>
        /// Streak data for one signal, kept in SignalTracking and removed when the signal stops
        /// matching.
        /// </summary>
        public class SignalTrackingState
        {
            public DateTime FirstSeenTime { get; set; }
            public DateTime LastBucketTime { get; set; }
            public int Count { get; set; }
        }
    }
}
